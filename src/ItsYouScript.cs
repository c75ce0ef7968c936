using UnityEngine;

/// <summary>
/// Keeps the "it's you" marker upright while its parent turns.
/// </summary>
public class ItsYouScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Undoes the parent's 180-degree flip each frame, so the marker is never drawn mirrored.
        gameObject.transform.rotation = Quaternion.identity;
    }
}
