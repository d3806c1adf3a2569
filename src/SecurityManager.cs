/*
 * At start, compares the configured app identifier with the running build's identifier; on a
 * mismatch, destroys the given object and quits.
 */
using UnityEngine;

public class SecurityManager : MonoBehaviour
{
    public GameObject scriptsGameObject;

    public string appIdentifier;

    void Start()
    {
        if (appIdentifier != string.Empty)
        {
            if (appIdentifier != Application.identifier)
            {
                Destroy(scriptsGameObject);
                Application.Quit();
            }
        }

        
    }

}
