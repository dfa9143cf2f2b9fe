using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Queues animator parameter changes so they apply at once, on entering the next state, or on
/// leaving it, tracked per layer by state name hash.
/// </summary>
public class AnimationController : EntityComponent
{
	//Debug Helpers:
	//just a boolean to turn this on/off
	public bool DebugMode = false;

	private class AnimVarHelper
	{
		public Rules.AnimationVar m_av;
		public int m_stateCalledFrom;	//we only want to apply the change once per time we enter a state, so just save the state we were in when this variable was set
		public int m_layer;				//tracking layer so we can track layer to state changes

		public AnimVarHelper(Rules.AnimationVar av, int currentStateHash, int layer)
		{
			this.m_av = av;
			this.m_stateCalledFrom = currentStateHash;
			this.m_layer = layer;
		}
	}

	private Animator m_animator;
	private int m_layerCount;		//there may be multiple layers for animation, such as YetiHero's head turning
	private List<int> m_currentState;
	private List<AnimVarHelper> m_onEnterVars = new List<AnimVarHelper>(10);
	private List<AnimVarHelper> m_onExitVars = new List<AnimVarHelper>(10);

	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start()
	{
		m_animator = gameObject.GetComponentInChildren<Animator>();
		if( m_animator )
		{
			m_layerCount = m_animator.layerCount;

			// One cached state hash per layer; Update indexes this list by layer, so it must match
			// layerCount.
			m_currentState = new List<int>( m_layerCount );
			for( int index = 0; index < m_layerCount; ++index ) 
			{				
				//cache out the current state
				m_currentState.Add( m_animator.GetCurrentAnimatorStateInfo(index).nameHash );

				//a little hardcoding here to turn the first layer weight off and the rest on - this way you can have an animation layer turned off and on just by adding or removing it from the blend tree
				if( index > 0 ) 
				{
					// Layer 0 keeps its existing weight; every other layer is forced to full
					// weight at start.
					m_animator.SetLayerWeight(index,1.0f);						
				}				
			}
			
			// were getting warnings for "layersAffectMassCenter is not supported but needs to be true for animation layers affecting the root motion."
			// when overrided animation layers are used. We dont use them anyway, so this gets rid of the warnings
			m_animator.layersAffectMassCenter = false;
		}
	}

	public void Update()
	{
		if( m_animator )
		{
			// check the layer to state changes
			for( int index = 0; index < m_layerCount; ++index ) 
			{
				//layer changed
				if( m_currentState[index] != m_animator.GetCurrentAnimatorStateInfo(index).nameHash )
				{
					//enter state vars
					for( int i = 0; i < m_onEnterVars.Count; ++i )
					{
						//state vars changed for this frame!
						if( m_onEnterVars[i].m_stateCalledFrom == m_currentState[index] && m_onEnterVars[i].m_layer == index )
						{
							//apply the change
							ProcessAnimationVar( m_onEnterVars[i].m_av );
							// Stepping the index back after RemoveAt keeps the loop from skipping
							// the entry that slides into the removed slot.
							m_onEnterVars.RemoveAt( i-- );
						}
					}

					//store the new state
					m_currentState[index] = m_animator.GetCurrentAnimatorStateInfo(index).nameHash;
					// The continue skips the exit-var check on the frame the state changes, so
					// exit vars only fire while a transition is underway from a state already
					// stored.
					continue;
				}
				else if( m_animator.IsInTransition(index) ) 
				{
					for( int i = 0; i < m_onExitVars.Count; ++i )
					{
						//state vars changed for this frame!
						if( m_onExitVars[i].m_stateCalledFrom != m_currentState[index] && m_onExitVars[i].m_layer == index )
						{
							//apply the change
							ProcessAnimationVar( m_onExitVars[i].m_av );
							m_onExitVars.RemoveAt( i-- );
						}
					}
				}
			
			}

			if( DebugMode )
			{
				DebugAnimations();	
			}		
		}
	}

	/// <summary>
	/// Updates the animator parameters.
	/// </summary>
	/// <param name="av">Av.</param>
	public void UpdateAnimatorInputs( Rules.AnimationVar av )
	{
		if( !m_animator )
		{
			return;
		}

		AnimvarTiming when = AnimvarTiming.IMMEDIATE;

		//overriding the when value
		if( !string.IsNullOrEmpty(av.when) )
		{
			when = ReflectionCache.Instance.StringToEnum<AnimvarTiming>( av.when );
		}

		if( when == AnimvarTiming.IMMEDIATE )
		{
			ProcessAnimationVar(av);
		}
		else if( when == AnimvarTiming.ON_ENTER_NEXT_STATE )
		{
			// The state is read from av.layer, the layer the entry is matched against later.
			m_onEnterVars.Add( new AnimVarHelper( av, m_animator.GetCurrentAnimatorStateInfo(av.layer).nameHash, av.layer ) );
		}
		else if( when == AnimvarTiming.ON_EXIT_NEXT_STATE )
		{
			m_onExitVars.Add( new AnimVarHelper( av, m_animator.GetCurrentAnimatorStateInfo(av.layer).nameHash, av.layer ) );
		}

		if( av.avList != null && av.avList.Count > 0 )
		{
			for( int i = 0; i < av.avList.Count; i++ )
			{
				// Nested vars are handled recursively, each with its own timing.
				UpdateAnimatorInputs(av.avList[i]);
			}
		}
	}

	/// <summary>
	/// Processes the animation variable.
	/// </summary>
	/// <param name="av">Av.</param>
	private void ProcessAnimationVar( Rules.AnimationVar av )
	{
		if( string.IsNullOrEmpty(av.varName) )
		{
			Debug.LogError("AnimationVar " + av.name + " has no varName!");
		}

		if( av.type.Equals("bool") )
		{
			bool value = Convert.ToBoolean(av.value);
			m_animator.SetBool( av.varName, value );
		}
		else if( av.type.Equals("float") )
		{
			float value = Convert.ToSingle(av.value);
			m_animator.SetFloat( av.varName, value );
		}
		else if( av.type.Equals("int") )
		{
			int value = Convert.ToInt32(av.value);
			m_animator.SetInteger( av.varName, value );
		}
		else if( av.type.Equals("randomfloat") )
		{
			float maxValue = Convert.ToSingle(av.value);
			// Random.Range with float bounds can return maxValue itself.
			float value = UnityEngine.Random.Range(0.0f,maxValue);
			m_animator.SetFloat( av.varName, value );
		}
		else if( av.type.Equals("randomanim") )
		{
			int maxValue = Convert.ToInt32(av.value);
			// The int overload of Random.Range excludes maxValue, so a value of 3 yields 0, 1 or
			// 2.
			int value = UnityEngine.Random.Range(0,maxValue);
			m_animator.SetFloat( av.varName, value );
		}
		else
		{
			//not a native type, lets see if we can find this type as an enum
			Type t = Type.GetType( av.type );
			// Any other type string is treated as an enum type name and its value parsed to the
			// enum's integer.
			int value = (int)Enum.Parse(t,av.value);
			m_animator.SetInteger( av.varName, value );
		}
	}

	/// <summary>
	/// Forces a value to the animator
	/// </summary>
	/// <param name="name">Input Name.</param>
	/// <param name="value">Value.</param>
	/// <typeparam name="T">Type of value.</typeparam>
	public void ForceInput<T>( string name, T value )
	{
		if( m_animator == null )
			m_animator = gameObject.GetComponentInChildren<Animator>();

		// The runtime type of value picks the setter, so a boxed float passed as object still goes
		// to SetFloat.
		Type t = value.GetType();
		if( t == typeof(float) )
		{
			m_animator.SetFloat(name,((float)((object)value)));
		}
		else if( t == typeof(int) )
		{
			m_animator.SetInteger(name,((int)((object)value)));
		}
		else if( t == typeof(bool) )
		{
			m_animator.SetBool(name,((bool)((object)value)));
		}
		else
		{
			Debug.Log("do we need to force another type of animator input");
		}
	}

	/// <summary>
	/// Debugs the animations.
	/// </summary>
	private void DebugAnimations()
	{
		if( Input.GetKeyDown(KeyCode.W) )
		{
			m_animator.SetBool("Ascend",true);
		}
		else if( Input.GetKeyUp(KeyCode.W) )
		{
			m_animator.SetBool("Ascend",false);
		}

		if( Input.GetKeyDown(KeyCode.S) )
		{
			m_animator.SetBool("Descend",true);
		}
		else if( Input.GetKeyUp(KeyCode.S) )
		{
			m_animator.SetBool("Descend",false);
		}

		if( Input.GetKeyDown(KeyCode.D) )
		{
			m_animator.SetBool("Meelee",true);
		}
		else if( Input.GetKeyUp(KeyCode.D) )
		{
			m_animator.SetBool("Meelee",false);
		}

		if( Input.GetKeyDown(KeyCode.Q) )
		{
			m_animator.SetBool("GutHit",true);
		}
		else if( Input.GetKeyUp(KeyCode.Q) )
		{
			m_animator.SetBool("GutHit",false);
		}
		
		
		if( Input.GetKeyDown(KeyCode.A) )
		{
			m_animator.SetBool("Shoot",true);
		}
		else if( Input.GetKeyUp(KeyCode.A) )
		{
			m_animator.SetBool("Shoot",false);
		}
	}
}
