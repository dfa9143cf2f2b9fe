/*
 * Swaps this object's materials between a full and a reduced shader based on squared distance to
 * the main camera, rechecked by a coroutine started once from Start.
 */
using UnityEngine;
using System.Collections;

public class DynamicShaderLOD : MonoBehaviour
{
    public float lodDistance = 100f;
    public float lodDistance2;
    public float distance2 = -1f;
    public Shader reducedShader;
    public Shader fullShader;
    
    public Shader currentShader;

    void Start()
    {
        StartCoroutine("UpdateLOD");
    }

    void ReplaceShader(Shader oldShader, Shader newShader)
    {
    	foreach(Material material in renderer.materials) { 
    		if(material.shader == oldShader) {
    			material.shader = newShader;  
    		} 
    	} 
    }

	IEnumerator UpdateLOD()
	{
		float frameTime = 1f / 30f;
		float interval = frameTime*5f;
		// A random first delay spreads the checks of many objects across the interval of about
		// 0.167 s.
		float period = Random.Range(0f,interval);
		
		Transform cam = Camera.main.transform;
		// Squaring once lets the loop compare against sqrMagnitude without a square root, so 100
		// becomes 10000.
		lodDistance2 = lodDistance*lodDistance;
		// Materials are assumed to start on fullShader, because ReplaceShader only changes
		// materials whose shader matches currentShader.
		currentShader = fullShader;
		
        for(;;)
        {
        	distance2 = (transform.position-cam.position).sqrMagnitude;
        	Shader s = null;
        	if(distance2<=lodDistance2) {
        		s = fullShader;
        	} else {
        		s = reducedShader;
        	}
	        
	        if(s!=currentShader) {
		        ReplaceShader(currentShader, s);
		        currentShader = s;
		    }
        	    
            yield return new WaitForSeconds(period);
            
            // After the first random wait, every later check waits the full interval.
            period = interval;
        }
	}
}
