/*
 * Serves as the base for particle behaviors and lets a group owner copy its behavior onto group
 * members, keep their values in step, and remove those copies again. Subclasses assign
 * particlePrefab, the child object this class hides, shows and finally destroys. Each copy is
 * marked with the hidden AddedByGroupOwner flag and as unserializable. Only flagged copies are
 * destroyed, either when Apply To Members is turned off or when the owner's behavior is removed.
 */
using System.Collections.Generic;
using UnityEngine;

    public class KParticleBaseBehavior : KBehavior {
        /// <summary>
        /// Child object that holds the particle systems. Subclasses assign it, and it is destroyed
        /// when the behavior is removed.
        /// </summary>
        protected GameObject particlePrefab;
        
         
        protected override void BehaviorSetup () {
            attributeMask = BehaviorAttribute.Sounds;
            behaviorName = "Base Particle Effect";
            behaviorClassName = "KParticleBaseBehavior";

            //version number
            version = new int[]{ 2, 0, 0 };
            
            // Apply To Members exists only on group owners, so code that reads it checks first
            // that the property is there.
            if( gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() ) {
                AddProperty( "Apply To Members", new KProperty( KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_apply_to_members", false ) );
            } else {
            }
            
            // Marks copies made by an owner, so removal touches only those and leaves any behavior
            // a member added itself.
            KProperty addedByGroupOwnerProp = new KProperty( KProperty.KPropertyGUI.Bool, "Hidden Flags", "AddedByGroupOwner", false );
            addedByGroupOwnerProp.showInInspector = false;
            AddProperty( "AddedByGroupOwner", addedByGroupOwnerProp );
        }
        
		public override void PropertyUpdated( string propertyName ) {
			switch( propertyName ) {
                
				case "Apply To Members":
					bool applyToMembers = (bool) GetProperty( "Apply To Members" ).value;
					if( applyToMembers == true ) {
						if( gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() && particlePrefab != null ) {
							KObjectGroup group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject( gameObject );
                            if( group == null )
                                break;
							List<KObject> objects = group.groupObjects;
							foreach ( KObject obj in objects ) {
								// Members that already have this class keep their own behavior.
								// Only members without it get a copy carrying all of this
								// behavior's property values.
								if( obj.gameObject.GetComponent( behaviorClassName ) == null ) {
									KParticleBaseBehavior behavior = (KParticleBaseBehavior) ComponentHelper.AddComponent( obj.gameObject, behaviorClassName );
									behavior.SetPropertiesToOther( this );
									behavior.SetProperty( "AddedByGroupOwner", true );
									behavior.attributeMask |= BehaviorAttribute.Unserializable;
								}
							}
							// The owner then disables and hides its own effect, leaving the
							// members to show it.
							this.enabled = false;
							particlePrefab.SetActive(false);
						}
					} else {
						if( particlePrefab != null ) {
							// remove particles from my members
							KObjectGroup group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject( gameObject );
                            if( group == null )
                                break;
							List<KObject> objects = group.groupObjects;
							foreach ( KObject obj in objects ) {
								KParticleBaseBehavior behavior = obj.gameObject.GetComponent<KParticleBaseBehavior>();
								if( behavior != null && (bool) behavior.GetProperty( "AddedByGroupOwner" ).value == true ) {
									// Only flagged copies are destroyed. Afterwards the owner's
									// own effect is enabled and shown again.
									Destroy( behavior );
								}
							}
							this.enabled = true;
							particlePrefab.SetActive(true);
						}
					}
				break;
                
				default:
				break;
			}
		}
        
        public void SetDepthIndex(string s)
        {
            SetProperty("Depth Index", s);
        }

        /// <summary>
        /// Passes one property value to every member that has a particle behavior of any subclass,
        /// copies and member-added ones alike. It does so only while this object is a group owner
        /// with Apply To Members on and a particle child.
        /// </summary>
        public void ApplyPropertyToMembersIfNecessary( string propertyName, object value ) {
            bool applyToMembers = false;
            if( GetProperty( "Apply To Members" ) != null ) {
                applyToMembers = (bool) GetProperty( "Apply To Members" ).value;  
            }
            
			if( gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() && applyToMembers == true ) {
				if( particlePrefab != null ) {
					KObjectGroup group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject( gameObject );
                    if( group == null )
                        return;
					List<KObject> objects = group.groupObjects;
					foreach ( KObject obj in objects ) {
						KParticleBaseBehavior behavior = obj.gameObject.GetComponent<KParticleBaseBehavior>();
						if( behavior != null ) {
							behavior.SetProperty( propertyName, value );
						}
					}
				}
			}
        }
        
        protected override void OnBehaviorRemoved () {
            base.OnBehaviorRemoved();
            
            // destroy any behaviors that I added to my groupmembers
            if( gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() ) {
                // delete it from other members
                KObjectGroup group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject( gameObject );
                if( group != null ) {
                    List<KObject> objects = group.groupObjects;
                    foreach ( KObject obj in objects ) {
                        // Looks the component up by class name, so only this exact behavior class
                        // is checked, unlike the type lookups in the other member loops.
                        KParticleBaseBehavior behavior = (KParticleBaseBehavior) obj.gameObject.GetComponent( behaviorClassName );
                        if( behavior != null && (bool) behavior.GetProperty( "AddedByGroupOwner" ).value == true ) {
                            Destroy( behavior );
                        }
                    }
                }
            }
            
            // The particle child is destroyed whether or not this object is a group owner.
            Destroy( particlePrefab );
        }
    }
