using UnityEngine;

namespace Photon
{
    /// <summary>This class adds the property photonView, while logging a warning when your game still uses the networkView.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView pvCache;

        /// <summary>Cache for the PhotonView on this GameObject. You can use this as replacement for the .photonView</summary>
        public PhotonView photonView
        {
            get
            {
                // PhotonView.Get runs only while the cache is empty; after that the saved view is
                // returned.
                if (this.pvCache == null)
                {
                    this.pvCache = PhotonView.Get(this);
                }

                return this.pvCache;
            }
        }

    }
}
