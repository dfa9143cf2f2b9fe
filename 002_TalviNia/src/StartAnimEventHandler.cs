/*
 * Eases the Animator's RandomAnim float from its current value to a new random index over
 * blendTime seconds, one step per Update.
 */
using UnityEngine;

public class StartAnimEventHandler : MonoBehaviour {

	// publics
	public int numStartAnims = 3;
	public float blendTime = 0.3f;
	
	// privates
	Animator animator = null;
	int randomAnimVarHash = Animator.StringToHash("RandomAnim");
	
	float desiredBlend = 0.0f;
	float startBlend = 0.0f;
	
	float elapsedTime = 0.0f;
	
	bool blending = false;

	// methods
	void Awake()
	{
		animator = GetComponent<Animator>();
	}
	
	void PickNewRandomAnim()
	{
		if( numStartAnims > 1 )
		{
			startBlend = animator.GetFloat(randomAnimVarHash);
			
			int currentStartAnim = (int)startBlend;
			
			// Random.Range with ints excludes its max, so with 3 anims it picks 0, 1 or 2,
			// retrying at most 32 times until the index differs from the current one.
			for( int ii = 0; ((int)desiredBlend == currentStartAnim) && (ii < 32); ++ii )
			{
				desiredBlend = Random.Range(0,numStartAnims);	
			}
			
			blending = true;
			elapsedTime = 0.0f;
		}		
	}
	
	void Update()
	{
		if( blending )
		{
			float newBlend = desiredBlend;
			// At elapsed 0.15 of 0.3, the value is halfway. Once past blendTime, the exact target
			// is written and blending stops.
			if( elapsedTime <= blendTime )
			{
				float ratio = elapsedTime / blendTime;
				ratio = Mathf.Clamp(ratio, 0.0f, 1.0f);
				newBlend = Mathf.Lerp(startBlend, desiredBlend, ratio);
			}
			else
			{
				blending = false;
			}
		
			elapsedTime += Time.deltaTime;
			
			animator.SetFloat(randomAnimVarHash, newBlend);
		}
	}
} // end StartAnimEventHandler
