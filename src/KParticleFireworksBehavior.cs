/*
 * Spawns a fireworks prefab as a child of the object at its local origin and drives it from an
 * "Active" flag and a draw-order setting. PropertyUpdated defers to the base class for group
 * handling, forwards changes to member particle behaviors while "Apply To Members" is on, then
 * toggles root emission, a looper child and playback. Selecting the object saves the root emission
 * state in emissionEnabled and plays a one-second preview that InterimStop ends unless running;
 * deselecting writes the saved state back. "Active" also writes emissionEnabled, so a later
 * deselection restores the newly chosen value.
 */
using UnityEngine;

    public class KParticleFireworksBehavior : KParticleBaseBehavior {
        /// <summary>
        /// Loaded only when no child named behaviorName is found.
        /// </summary>
        public string prefabName = "Particles/Prefabs/Firework_Effect_Show_1";
		/// <summary>
		/// Holds the emission state from before a selection preview so deselecting can restore it.
		/// </summary>
		private bool emissionEnabled;
        protected override void BehaviorSetup () {
            base.BehaviorSetup ();
            
            attributeMask = BehaviorAttribute.Sounds;
            behaviorName = "Fireworks Effect";
            behaviorClassName = "KParticleFireworksBehavior";

            //version number
            version = new int[]{ 2, 0, 0 };
            
            AddCategoryIcon( behaviorName, "Behaviors/b_fireworks.png" );
            
            AddProperty( "Active", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true ) );
            
            AddAction( "SetEffectActive", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true ) );
            
            KProperty depthIndexProp = new KProperty( KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset" );
            depthIndexProp.showInInspector = false;
            AddProperty( "Depth Index", depthIndexProp );

            AddAction( "SetDepthIndex", new KProperty( KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset" ) );

            KObject parent = ThisObject;

            Vector3 pos = Vector3.zero;
            if( transform.Find( behaviorName ) == null ) {
                // Instantiated at world zero, so the child only sits on the object after its local
                // position is reset below.
                particlePrefab = Instantiate(Resources.Load(prefabName), pos, Quaternion.identity) as GameObject;
                particlePrefab.transform.SetParent( gameObject.transform );
                particlePrefab.layer = gameObject.layer;
                particlePrefab.name = behaviorName;
				// SetParent keeps the world position by default, so without this reset the child
				// would stay at world zero instead of the object's origin.
				particlePrefab.transform.localPosition = Vector3.zero;
            } else {
                particlePrefab = transform.Find( behaviorName ).gameObject;
            }

            // Runs on both branches so a reused child also gets its draw order refreshed.
            UpdateSortOrder();
        }
        
		public override void PropertyUpdated( string propertyName ) {
			base.PropertyUpdated( propertyName );
			
			if( propertyName != null && GetProperty( propertyName ) != null ) {
				ApplyPropertyToMembersIfNecessary( propertyName, GetProperty( propertyName ).value );
			}
			
			switch( propertyName ) {
				case "Active":
					if( particlePrefab ) {
						ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
						bool active = (bool) GetProperty( "Active" ).value;
						if ( ps ) {
                            var em = ps.emission;
							em.enabled = active;
							// Kept in step here so a deselection after this change restores the
							// new value rather than the one saved at selection.
							emissionEnabled = active;
							
                            // This named looper child is switched with "Active"; the prefab must
                            // contain it or this line throws.
                            particlePrefab.transform.Find ("Firework_Show_Looper_1").gameObject.SetActive( active);
							
							// Playback follows the flag on every subsystem, while emission was
							// changed on the root only.
							if ( active == true ) {
								RunParticleSystemRecursively();
							} else {
								StopParticleSystemRecursively();
							}
						}
					}
				break;
                
				case "Depth Index":
                    // The stored text itself is not read; the order comes from the object's
                    // renderer.
                    UpdateSortOrder();
				break;
				
				default:
				break;
			}
		}
		
        private void UpdateSortOrder() {
            // Each renderer under the child gets the object's sortingOrder plus one, for example 0
            // becomes 1; with no renderer on the object nothing changes.
            Renderer[] childRenderers = particlePrefab.GetComponentsInChildren<Renderer>();
            int i;
            for( i = 0; i < childRenderers.Length; i++ ) {
                if( gameObject != null && gameObject.GetComponent<Renderer>() != null )
                    childRenderers[i].sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
            }
        }

		public void OnObjectSelected() {
			if (particlePrefab != null) {
				ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
				if (ps) {
					var em = ps.emission;
					// Only the root system's emission flag is saved and later restored.
					emissionEnabled = em.enabled;
				}
			}
			// Preview forces play for one second; the state saved above undoes its effect on
			// emission after deselection.
			PlayParticleSystemRecursivelyOnce ();
		}

        public void PlayParticleSystemRecursivelyOnce() {
            RunParticleSystemRecursively();
            // Invoke finds InterimStop by its string name, so a rename stops the preview from
            // ending.
            Invoke( "InterimStop", 1.0f );
        }
        private void InterimStop() {
            if (behaviorRunning == false) {
                StopParticleSystemRecursively();
            }
        }


		public void StopParticleSystemRecursively() {
			if( particlePrefab != null ) {
				ParticleSystem[] particlesInSubTree = particlePrefab.GetComponentsInChildren<ParticleSystem>();
				foreach ( var particle in particlesInSubTree ) {
					particle.Stop();
				}
			}
		}

		public void OnObjectDeselected() {
			if (behaviorRunning == false)
				StopParticleSystemRecursively ();
			// Emission is restored even while the behavior is running, so a preview never leaves
			// it changed.
			if (particlePrefab != null) {
				ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
				if ( ps ) {
					var em = ps.emission;
					em.enabled = emissionEnabled;
				}
			}
		}
        
		/// <summary>
		/// Only Play is called and emission flags stay as they are, so a system with emission off
		/// starts without emitting new particles.
		/// </summary>
		public void RunParticleSystemRecursively() {
			if( particlePrefab != null ) {
				ParticleSystem[] particlesInSubTree = particlePrefab.GetComponentsInChildren<ParticleSystem>();
				foreach ( var particle in particlesInSubTree ) {
					particle.Play();
				}
			}
		}
        
		/// <summary>
		/// Stores the flag under "Active", the name PropertyUpdated acts on.
		/// </summary>
		public void SetEffectActive( bool val ){
			SetProperty( "Active", val );
		}
	}
