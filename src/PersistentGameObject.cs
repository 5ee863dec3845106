/*
 * Keeps one surviving object per game object name across scene loads, using a static
 * name-to-object map that every instance shares.
 */
using UnityEngine;
using System.Collections.Generic;

public class PersistentGameObject : MonoBehaviour {
    public string ID;

    private void Awake () {
        ID = gameObject.name;

        if (_instances.ContainsKey (ID)) {
            GameObject original = _instances [ID];
            // A destroyed original compares equal to null in Unity, so a newcomer under the same
            // name takes its place in the map below.
            if (original != null) {
                if (Object.ReferenceEquals (gameObject, original)) {
                    return;
                } else {
                    Destroy (gameObject);
                    return;
                }
            }
        }

        _instances [ID] = gameObject;
        DontDestroyOnLoad (gameObject);
    }

	private static Dictionary<string, GameObject> _instances = new Dictionary<string, GameObject>();
}
