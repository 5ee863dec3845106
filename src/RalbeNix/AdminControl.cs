/*
 * Each frame, shows the first child object while GameManager.instance.isClientAdmin is true and
 * hides it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeNix
{
    public class AdminControl : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            // The guard keeps GetChild(0) from throwing when there are no children; other children
            // are never touched.
            if (transform.childCount > 0)
            {
                // The activeSelf checks mean SetActive is called only when the state must change.
                if (GameManager.instance.isClientAdmin
                    && transform.GetChild(0).gameObject.activeSelf == false)
                    transform.GetChild(0).gameObject.SetActive(true);
                else if (!GameManager.instance.isClientAdmin
                    && transform.GetChild(0).gameObject.activeSelf == true)
                    transform.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
