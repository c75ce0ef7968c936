using UnityEngine;

/// <summary>
/// Short-lived hit spark, gone half a second after it appears.
/// </summary>
public class EffectScript : MonoBehaviour
{
    void Start()
    {
        Destroy(gameObject, 0.5f);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
