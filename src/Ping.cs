/*
 * Shows the network client's round-trip time in the attached Text, refreshed every frame once
 * Awake has cached the label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Ping : MonoBehaviour {
    private Text label;
    private int frameCount;
    private float timeSum;

    private void Awake()
    {
        label = GetComponent<Text>();
    }

    private void Update()
    {
        label.text = "Ping: " + NetworkManager.singleton.client.GetRTT();
    }
}
