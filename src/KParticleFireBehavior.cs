/*
 * Spawns a fire particle prefab from Resources as a child of the object and keeps that child in
 * step with the behavior's properties. PropertyUpdated first lets the base class add or remove
 * copies on group members, then forwards the changed value to member particle behaviors while
 * "Apply To Members" is on, and finally applies it to the child as emission, playback, position,
 * rotation, x scale, shader or draw order. Selecting the object plays a one-second preview that
 * InterimStop ends unless the behavior is running. The public setters only store values through
 * SetProperty under the names PropertyUpdated switches on.
 */
using System.Collections.Generic;
using UnityEngine;

    public class KParticleFireBehavior : KParticleBaseBehavior {
        /// <summary>
        /// Resource path loaded only when no child named behaviorName exists yet.
        /// </summary>
        public string prefabName = "Particles/Prefabs/Fire_1";
        public KDirection flowDirection;
        /// <summary>
        /// Width slider value v becomes x scale v / 1000 * 12; the default 8 gives 0.096.
        /// </summary>
        private float sliderMultiplier = 12.0f;
        /// <summary>
        /// Properties are registered before the child is created because ResetFlowDirection reads
        /// "Flow Direction" and would fail if it were not yet added.
        /// </summary>
        protected override void BehaviorSetup () {
            base.BehaviorSetup ();
            
            // Overrides whatever mask the base setup assigned, so this class alone decides the
            // attributes.
            attributeMask = BehaviorAttribute.Sounds;
            behaviorName = "Fire Particle Effect";
            behaviorClassName = "KParticleFireBehavior";

            //version number
            version = new int[]{ 2, 0, 0 };
            
            AddCategoryIcon( behaviorName, "Behaviors/b_fire.png" );
            
            // Defaults to true, so a newly added fire emits at once without a separate trigger.
            AddProperty( "Active", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true ) );
            
            AddAction( "SetEffectActive", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true ) );
            
            Dictionary<string,object> floatDic = new Dictionary<string,object>();
            floatDic.Add( "display", "Position" );
            floatDic.Add( "update_rate_x", 0.01f );
            floatDic.Add( "update_rate_y", 0.01f );
            
            AddProperty( "Offset", new KProperty( KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", Vector3.zero, floatDic ) );
            
            AddAction( "SetOffset", new KProperty( KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", Vector3.zero, floatDic ) );
            
            // Angle in degrees; ResetFlowDirection adds 90 before rotating.
            AddProperty( "Flow Direction", new KProperty( KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_flow_dir", 90.0f ) );
            
            AddAction( "SetFlowDirection", new KProperty( KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_flow_dir", 90.0f ) );
			
			AddProperty( "Width", new KProperty( KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_width", 8.0f ) );
            
            AddAction( "SetWidth", new KProperty( KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_width", 8.0f ) );
            
            AddProperty( "Glow", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_glow", false ) );

            KProperty depthIndexProp = new KProperty( KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset" );
            depthIndexProp.showInInspector = false;
            AddProperty( "Depth Index", depthIndexProp );

            AddAction( "SetDepthIndex", new KProperty( KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset" ) );
            
            Vector3 pos = Vector3.zero;
            
            // The effect is placed at the parent's world position and parented to it, unlike the
            // impact effect, which resets to local zero.
            KObject parent = ThisObject;
            if( parent )
                pos = parent.gameObject.transform.position;
            
            // The child is found by name, so the name given at creation must stay equal to
            // behaviorName or a second setup spawns a duplicate.
            if( transform.Find( behaviorName ) == null ) {
                particlePrefab = Instantiate(Resources.Load(prefabName), pos, Quaternion.identity) as GameObject;
                particlePrefab.transform.SetParent( gameObject.transform );
                particlePrefab.layer = gameObject.layer;
                particlePrefab.name = behaviorName;
                
                // Only a newly created child gets its rotation set here; a reused child keeps the
                // rotation it already had.
                ResetFlowDirection();
                
                UpdateSortOrder();
            } else {
                particlePrefab = transform.Find( behaviorName ).gameObject;
            }
        }
        
		public override void PropertyUpdated( string propertyName ) {
			base.PropertyUpdated( propertyName );
			
			// The null check skips forwarding for names that have no registered property.
			if( propertyName != null && GetProperty( propertyName ) != null ) {
				ApplyPropertyToMembersIfNecessary( propertyName, GetProperty( propertyName ).value );
			}
			
			switch( propertyName ) {
				
				case "Color":
					if( particlePrefab ) {
						ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
						
						if( ps ) {
                            var main = ps.main;
							// Only the root system's start color changes; child systems keep their
							// own colors.
							main.startColor = (Color) GetProperty( "Color" ).value;
						} else {
						}
					} else {
					}
				break;
                
				case "Active":{
					if( particlePrefab ) {
						ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
						bool active = (bool) GetProperty( "Active" ).value;
						if ( ps ) {
                            var em = ps.emission;
							em.enabled = active;
						}
						// Play and stop run even without a root ParticleSystem, so child systems
						// still follow "Active".
						if ( active == true ) {
							RunParticleSystemRecursively();
						} else {
							StopParticleSystemRecursively();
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
				
				case "Flow Direction":
					// The whole rotation is rebuilt from the stored angle rather than adjusted
					// from the current one.
					ResetFlowDirection();
				break;
                
				case "Width":
    				if( particlePrefab ) {
    					// For example a slider value of 50 gives 50 / 1000 * 12 = 0.6; only x
    					// changes, so y and z keep the prefab's scale.
    					float width = (float) GetProperty( "Width" ).value / 1000.0f;
						width *= sliderMultiplier;
    					if( particlePrefab != null ) {
    						Vector3 lScale = particlePrefab.transform.localScale;
    						lScale.x = width;
    						particlePrefab.transform.localScale = lScale;
    					}
    				}
				break;
				
				// The shader is swapped only in play mode, so editor-time toggles leave the
				// material unchanged.
				case "Glow":
					if( Application.isPlaying ) {
						if( (bool)GetProperty( "Glow" ).value ) {
							ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
							ps.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Additive");
                        } else {
							ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
							ps.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
                        }
                    }
				break;
            
                case "Depth Index":
                    // The stored text is not read; the draw order is recomputed from the object's
                    // own renderer.
                    UpdateSortOrder();
                break;
				
				default:
				break;
			}
		}
        
        private void UpdateSortOrder() {
            // Each renderer under the child, root included, gets the object's sortingOrder plus
            // one, for example 3 becomes 4.
            Renderer[] childRenderers = particlePrefab.GetComponentsInChildren<Renderer>();
            int i;
            for( i = 0; i < childRenderers.Length; i++ ) {
                if( gameObject != null && gameObject.GetComponent<Renderer>() != null )
                    childRenderers[i].sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
            }
        }
		
		private void ResetFlowDirection() {
            float flowAmount = (float) GetProperty( "Flow Direction" ).value;
			// Adds 90 degrees so the default 90 points the flow along +90 after the 90 degree X
			// tilt that turns the system's emission into the 2D plane.
			particlePrefab.transform.localRotation = Quaternion.AngleAxis( flowAmount + 90.0f, Vector3.forward ) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
		}
		
		public void OnObjectSelected() {
			if ( particlePrefab != null ) {
			}
            // The preview goes through RunParticleSystemRecursively, so it also switches emission
            // on for every subsystem.
            PlayParticleSystemRecursivelyOnce();
		}
        
        public void PlayParticleSystemRecursivelyOnce() {
            RunParticleSystemRecursively();
            // Invoke finds the method by its string name, so renaming InterimStop breaks the
            // delayed stop without a compile error.
            Invoke( "InterimStop", 1.0f );
        }
        
        /// <summary>
        /// A group owner stops the fire effects on its members instead of its own, since its own is
        /// hidden while applied to members.
        /// </summary>
        private void InterimStop() {
            if (behaviorRunning == false) {
                if (gameObject.GetComponent<KBaseBehavior>().IsGroupOwner()) {
                    KObjectGroup group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
                    if (group == null)
                        return;
                    List<KObject> objects = group.groupObjects;
                    foreach (KObject obj in objects) {
                        // Members are looked up by the fire type specifically, so other particle
                        // behaviors on members are not stopped.
                        KParticleFireBehavior particleBehavior = obj.gameObject.GetComponent<KParticleFireBehavior>();
                        if (particleBehavior) {
                            particleBehavior.StopParticleSystemRecursively();
                        }
                    }
                } else {
                    StopParticleSystemRecursively();
                }
            }
        }
        
        public void StopParticleSystemRecursively() {
            if( particlePrefab != null ) {
                ParticleSystem[] particlesInSubTree = particlePrefab.GetComponentsInChildren<ParticleSystem>();
                foreach ( var particle in particlesInSubTree ) {
                    // ParticleSystem.Stop by default stops emitting and lets live particles finish
                    // their lifetime.
                    particle.Stop();
                }
            }
        }
		
		public void OnObjectDeselected() {
            // A running behavior keeps playing after deselection; only the preview is cut short.
            if( behaviorRunning == false )
                StopParticleSystemRecursively();
			if ( particlePrefab != null ) {
			}
		}
		
		/// <summary>
		/// Fire ignores runtime toggling and follows only its "Active" property.
		/// </summary>
		protected override void RuntimeToggledLogic() {
		}
		
		public void RunParticleSystemRecursively() {
			if( particlePrefab != null ) {
				ParticleSystem[] particlesInSubTree = particlePrefab.GetComponentsInChildren<ParticleSystem>();
				foreach ( var particle in particlesInSubTree ) {
                    // Unlike the other effects, running the fire re-enables emission on every
                    // subsystem.
                    var em = particle.emission;
					// Emission is set before Play so each system emits new particles as soon as it
					// starts.
					em.enabled = true;
					particle.Play();
				}
			}
		}
		
		/// <summary>
		/// Each setter stores its value under the matching property name handled in
		/// PropertyUpdated.
		/// </summary>
		public void SetEffectActive( bool val ){
			SetProperty( "Active", val );
		}
		
		public void SetFlowDirection( float dir ){
			SetProperty( "Flow Direction", dir );
		}
		
		public void SetWidth( float f ){
			SetProperty( "Width", f );
		}
        
        public void SetColor( Color c ) {
            SetProperty( "Color", c );
        }
        
		public void SetOffset(Vector3 _offset){
			SetProperty( "Offset", _offset );
		}
	}
