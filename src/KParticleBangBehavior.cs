/*
 * Attaches one impact particle effect, picked from five prefabs, to its game object as a child
 * object, and lets editor properties and actions control it. BehaviorSetup registers the
 * properties and either builds the first prefab or reuses a child that already has the behavior's
 * name. PropertyUpdated then reacts to each change: it swaps the child when Effect changes and
 * passes each value to group members through the base class. The shared state is the
 * particlePrefab field. The play and stop methods walk every ParticleSystem under it, and emission
 * on its root system decides whether it keeps emitting.
 */
using System.Collections.Generic;
using UnityEngine;

    public class KParticleBangBehavior : KParticleBaseBehavior {
        /// <summary>
        /// Resource paths kept parallel to prettyNames: the selected name is looked up in
        /// prettyNames and the same index is loaded from here, so both arrays must stay in the same
        /// order.
        /// </summary>
        public string[] prefabName = {
			"Particles/Prefabs/Impact_Bang_1",
			"Particles/Prefabs/Impact_Poof_1",
			"Particles/Prefabs/Impact_Splat_1",
			"Particles/Prefabs/Impact_Zap_1",
			"Particles/Prefabs/Impact_Splash_1"
		};

		/// <summary>
		/// Index of the prefab now built as the child. It starts at 0 because setup loads
		/// prefabName[0], so picking "Bang" first does not rebuild the child.
		/// </summary>
		private int lastEffectIndex = 0;
		
		/// <summary>
		/// Display names shown in the Effect list. The chosen string, not its index, is stored as
		/// the property value.
		/// </summary>
		public string[] prettyNames = {
			"Bang",
			"Poof",
			"Splat",
			"Zap",
			"Splash"
		};
        protected override void BehaviorSetup () {
            base.BehaviorSetup ();
            
            attributeMask = BehaviorAttribute.Sounds;
            behaviorName = "IMPACT Particle Effect";
            behaviorClassName = "KParticleBangBehavior";

            //version number
            version = new int[]{ 2, 0, 0 };
            
            AddCategoryIcon( behaviorName, "Behaviors/b_impact.png" );
            
            AddProperty( "Active On Start", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active_start", false ) );
            
            AddAction( "RunEffect", new KProperty( KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_run_effect") );
            
            // One option dictionary is shared by the Offset property and the SetOffset action.
            Dictionary<string,object> floatDic = new Dictionary<string,object>();
            floatDic.Add( "display", "Position" );
            floatDic.Add( "update_rate_x", 0.01f );
            floatDic.Add( "update_rate_y", 0.01f );
            
            AddProperty( "Offset", new KProperty( KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", Vector3.zero, floatDic ) );
            
            AddAction( "SetOffset", new KProperty( KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", Vector3.zero, floatDic ) );


            Dictionary<string,object> listDic = new Dictionary<string, object>();
            listDic.Add("listMembers", prettyNames);
			AddProperty( "Effect", new KProperty( KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_effect", prettyNames[0], listDic ) );
            
            AddAction( "SetWhichParticle", new KProperty( KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_effect", prettyNames[0], listDic ) );

            // Depth Index is hidden from the inspector, and a change to it only refreshes the sort
            // order.
            KProperty depthIndexProp = new KProperty( KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset" );
            depthIndexProp.showInInspector = false;
            AddProperty( "Depth Index", depthIndexProp );
            AddAction( "SetDepthIndex", new KProperty( KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset" ) );

            Vector3 pos = Vector3.zero;
			
			// check to see if this behavior is being added by the list
			// it adds this behavior to the object before we can set the 'Effect' property
			// to the right index in list.
			if( transform.Find( behaviorName ) == null ) {
				// The prefab is created at the origin, then reparented and zeroed locally, so it
				// sits on this object wherever that object is in the world.
				particlePrefab = Instantiate(Resources.Load(prefabName[0]), pos, Quaternion.identity) as GameObject;
				particlePrefab.transform.SetParent( gameObject.transform );
				particlePrefab.transform.localPosition = Vector3.zero;
				particlePrefab.layer = gameObject.layer;
				particlePrefab.name = behaviorName;
				
				// Draws the new particles one sorting step above this object's own renderer.
				UpdateSortOrder();
			} else {
				// A reused child keeps whichever prefab it was built from, while lastEffectIndex
				// stays 0 until Effect is handled.
				particlePrefab = transform.Find( behaviorName ).gameObject;
			}
        }
        
		public override void PropertyUpdated( string propertyName ) {
			base.PropertyUpdated( propertyName );
			
			// Values are forwarded before the local switch, so members get them even for property
			// names this class does not handle.
			if( propertyName != null && GetProperty( propertyName ) != null ) {
				ApplyPropertyToMembersIfNecessary( propertyName, GetProperty( propertyName ).value );
			}
			
			switch( propertyName ) {
				
				case "Active On Start":
				{
					if( particlePrefab ) {
						ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
						bool active = (bool) GetProperty( "Active On Start" ).value;
						if ( ps ) {
							// EmissionModule is a struct view onto the system, so setting enabled
							// on this local copy still changes the particle system.
							ParticleSystem.EmissionModule em = ps.emission;
							em.enabled = active;
							if( active == true ){
								RunParticleSystemRecursively();
							}
						}
					}
				}
				break;
				
				case "Offset":
				{
					if( particlePrefab ) {
						Vector3 offset = (Vector3)GetProperty( "Offset" ).value;
						if( particlePrefab != null ) {
							particlePrefab.transform.localPosition = offset;
						}
					}
				}
				break;
				
				case "Glow":
				{
					// Switches the root renderer between the additive and alpha-blended particle
					// shaders.
					if( (bool)GetProperty( "Glow" ).value ) {
						ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
						ps.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Additive");
					} else {
						ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
						ps.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
					}
				}
				break;
                
				case "Effect":
					string chosenString = (string) GetProperty( "Effect" ).value;
                    if( chosenString != null ) {
    					// Example: picking "Zap" gives newIndex 3. With lastEffectIndex 0, the old
    					// child is destroyed and prefabName[3] is loaded.
    					int newIndex = System.Array.IndexOf( prettyNames, chosenString );
    					
    					// A name not in the list (-1) keeps the current child and lastEffectIndex.
    					if( lastEffectIndex != newIndex && newIndex >= 0 ) {
    						
    						if( particlePrefab ) {
                                // Destroy is deferred and only allowed in play mode. In the
                                // editor, DestroyImmediate removes the child at once.
                                if( Application.isPlaying ) {
                                    Destroy( particlePrefab );
                                } else {
                                    DestroyImmediate( particlePrefab );
                                }   
    						}
    						if( newIndex >= 0 ) {
								lastEffectIndex = newIndex;
	    						particlePrefab = Instantiate(Resources.Load(prefabName[newIndex]), Vector3.zero, Quaternion.identity) as GameObject;
	    						particlePrefab.transform.SetParent( gameObject.transform );
	    						// The new child takes the current Offset rather than zero, so the
	    						// swap keeps its placement.
	    						Vector3 offset = (Vector3)GetProperty( "Offset" ).value;
	    						particlePrefab.transform.localPosition = offset;
	    						particlePrefab.layer = gameObject.layer;
	    						particlePrefab.name = behaviorName;
	    						// A group owner applying the effect to its members keeps its own hidden.
	    						particlePrefab.SetActive( enabled );
	                            UpdateSortOrder();
	                            // Plays the new effect right away so the choice is visible.
	                            RunParticleSystemRecursively();
    						}
    					}
                    }
				break;
            
                case "Depth Index":
                    UpdateSortOrder();
                break;
				
				default:
				break;
			}
            
		}
        
        /// <summary>
        /// Each child renderer gets this object's sortingOrder plus one, so 4 becomes 5. If this
        /// object has no Renderer, the children keep their own order.
        /// </summary>
        private void UpdateSortOrder() {
            Renderer[] childRenderers = particlePrefab.GetComponentsInChildren<Renderer>();
            int i;
            for( i = 0; i < childRenderers.Length; i++ ) {
                if( gameObject != null && gameObject.GetComponent<Renderer>() != null )
                    childRenderers[i].sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
            }
        }
		
		/// <summary>
		/// When running starts, emission follows Active On Start. When running stops, emission is
		/// turned off, but particles already emitted are left to finish.
		/// </summary>
		protected override void RuntimeToggledLogic() {
			if( behaviorRunning ) {
				if( particlePrefab != null ) {
					ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem> ();
					bool active = (bool)GetProperty ("Active On Start").value;
					if (ps != null) {
						var em = ps.emission;
						em.enabled = active;
						if (active == true) {
							RunParticleSystemRecursively ();
						}
					}
				}
			} else {
				if( particlePrefab != null ) {
					ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
					if( ps != null ) {
						var em = ps.emission;
						em.enabled = false;
					}
				}
			}
		}
		
		public void OnObjectSelected() {
			PlayParticleSystemRecursivelyOnce();
		}
		
		/// <summary>
		/// Plays every system under the child, then after one second stops them, unless the
		/// behavior has started running in the meantime.
		/// </summary>
		public void PlayParticleSystemRecursivelyOnce() {
			RunParticleSystemRecursively();
            Invoke( "InterimStop", 1.0f );
		}
        
        private void InterimStop() {
			if( behaviorRunning == false ) {
				StopParticleSystemRecursively();
			}
        }
		
		public void StopParticleSystemRecursively() {
			if( particlePrefab != null ) {
				// GetComponentsInChildren includes the root object, so the root system is stopped
				// as well.
				ParticleSystem[] particlesInSubTree = particlePrefab.GetComponentsInChildren<ParticleSystem>();
				foreach ( var particle in particlesInSubTree ) {
					particle.Stop();
				}
			}
		}
		
		/// <summary>
		/// While the behavior is running, deselecting the object leaves the effect playing.
		/// </summary>
		public void OnObjectDeselected() {
            if( behaviorRunning == false )
                StopParticleSystemRecursively();
		}
		
		/// <summary>
		/// A press fires the effect only outside running mode, and only on the press down.
		/// </summary>
		void OnPress(bool isDown) {
			if( behaviorRunning == false && isDown == true ) {
				RunEffect();
			}
		}
		
		/// <summary>
		/// Stores the name as the Effect property. A name that is not in prettyNames leaves the
		/// current child in place when Effect is handled.
		/// </summary>
		public void SetWhichParticle( string which ){
			SetProperty( "Effect", which );
		}
		
		public void RunParticleSystemRecursively() {
			if( particlePrefab != null ) {
				ParticleSystem[] particlesInSubTree = particlePrefab.GetComponentsInChildren<ParticleSystem>();
				foreach ( var particle in particlesInSubTree ) {
					particle.Play();
				}
			}
		}
		
		/// <summary>
		/// Unlike PlayParticleSystemRecursivelyOnce, this turns emission on first and schedules no
		/// stop, so the effect keeps emitting. Nothing happens if the root has no ParticleSystem.
		/// </summary>
		public void RunEffect() {
			if( particlePrefab != null ) {
				ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
				if( ps != null) {
					var em = ps.emission;
					em.enabled = true;
					RunParticleSystemRecursively();
				}
			}
		}
        
        public void SetColor(Color c) {
            SetProperty("Color", c);
        }
        
		public void SetOffset(Vector3 _offset){
			SetProperty( "Offset", _offset );
		}
	}
