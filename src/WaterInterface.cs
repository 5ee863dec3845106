/*
 * Gives the water surface height at a world x,z point, sampled from the attached Water component
 * at the current game time.
 */
using UnityEngine;
using BelroRa.Water;

public class WaterInterface : MonoBehaviour 
{

    Water water;


	// Use this for initialization
	void Start () 
    {
       water = this.GetComponent<Water>();
	}
	

    public float GetWaterHeightAtLocation(float x, float z)
    {

        return water.GetHeightAt(x, z, Time.time);
    }
}
