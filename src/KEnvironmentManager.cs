/*
 * Maker-side environment manager that reports IsMaker as true and renames a behavior's categories
 * and matching event phrases when its object joins an area. It decides whether a score is
 * submitted before the score window opens. It also pauses or resumes the scene and refreshes
 * sprite atlases after a load.
 */
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using GalnoVo;
using HGL;

/// <summary>
/// Singleton class derived from <see cref="KBaseEnviromentManager"/>.
/// Manages the complete environment for the Maker.
/// </summary>
public class KEnvironmentManager : KBaseEnviromentManager
{
	private static KEnvironmentManager instance;

	/// <summary>
	/// Gets the current instance.
	/// </summary>
	/// <returns>The instance.</returns>
	new public static KEnvironmentManager GetInstance () {
		// Unity's bool check also treats a destroyed instance as missing, so the scene is searched
		// again. If no instance exists, null is returned and the next call searches again.
		if (!instance) {
			instance = (KEnvironmentManager)FindObjectOfType (typeof(KEnvironmentManager));
        }
        return instance;
	}

	/// <summary>
	/// Determines whether this instance is in Maker.
	/// </summary>
	/// <returns><c>true</c> if this instance is in Maker; otherwise, <c>false</c>.</returns>
	public override bool IsMaker() {
		return true;
	}
	/// <summary>
	/// Renames object for a behavior and event if one exists
	/// </summary>
	public override void RenameObjects (KBehavior behavior, string behaviorName, KObject obj, bool behaviorRunning) {
		// Nothing is renamed while the behavior runs. The new name is "Join to " plus the
		// GameObject name, so an object named "Door" gives "Join to Door". If that already equals
		// behaviorName, nothing changes.
		if (!behaviorRunning ) {
			string newAreaName = ("Join to " +obj.gameObject.name);
			if (!newAreaName.Equals (behaviorName)) {
				foreach (KProperty prop in behavior.Properties.Values ) {
					prop.ChangeCategoryName (newAreaName);
				}
				foreach ( KProperty prop in behavior.Conditions.Values ) {
					prop.ChangeCategoryName (newAreaName);
				}
				foreach ( KProperty prop in behavior.Actions.Values ) {
					prop.ChangeCategoryName (newAreaName);
				}

				KEventManager eventManager = KEventManager.GetInstance ();
				// Only phrase blocks that are subscribed to this behavior's object and whose
				// behavior and category names both equal the old name are retargeted.
				foreach (KEventSentence eventSentence in eventManager.Events) {
					foreach (KEventBlock block in eventSentence.GetBlocks()) {
						if (block.GetType () == typeof(KEventBlockPhrase)) {
							KEventBlockPhrase phraseBlock = (KEventBlockPhrase)block;
							if (phraseBlock.subscribedObject == behavior.ThisObject &&
								phraseBlock.behaviorName == behaviorName &&
								phraseBlock.categoryName == behaviorName ) {
								phraseBlock.behaviorName = newAreaName;
								phraseBlock.categoryName = newAreaName;
							}
						}
					}
				}

				behaviorName = newAreaName;
			}
		}
	}

    public override void CallLeaderboardSending( float value )
    {
        // In official play a score is stored and sent once per competition entry, keyed by its
        // header url. After that only the window is shown. Other play types never submit.
        if ( TransitionManager.I.CurrentPlayType == PlayTypes.Official )
        {
            if ( UserData.I.HasUserScores( CompetitonKandus.I.CurrentJalbevik.header.url ) )
            {
                ShowScores( value );
            }
            else
            {
                SendScores( value );
                ShowScores( value );
            }
        }
        else
        {
            ShowScores( value );
        }
    }

    private void ShowScores( float value )
    {
        // The window is initialised with the value before it opens, so it shows this score.
        var window = (GameScoreScreen)HGL_WindowManager.I.GetWindow( "GameScoreScreen" ).GetComponent( typeof( GameScoreScreen ) );

        window.Init( value );

        HGL_WindowManager.I.OpenWindow( null, null, "GameScoreScreen" );
    }

    private void SendScores( float value )
    {
        // The score is saved locally before the request is queued, so later calls for the same url
        // skip sending even if this request does not succeed.
        UserData.I.SaveUserScores( CompetitonKandus.I.CurrentJalbevik.header.url, value );

        var request = ApiRequest.SendLeaderboardScore( LeaderboardRequestFinished, value, UserData.I.UserHref, CompetitonKandus.I.CurrentJalbevik.header );

        RequestQueue.I.AddRequest( request, true );

        RequestQueue.I.Send();
    }

    void LeaderboardRequestFinished( HTTPRequest req, HTTPResponse resp )
    {
    }

    public void SceneLoaded()
    {
        foreach ( KObject obj in SceneObjects )
        {
            KSpriteBehavior sprite = obj.gameObject.GetComponent<KSpriteBehavior>();
            if ( sprite == null )
                continue;

            sprite.RefreshTextureAtlas( true );
        }

    }

    public void PauseScene()
    {
        SetPlayStateAllSoundBehaviours( false );
        // Time.timeScale does not stop AudioSource playback, so sounds are paused separately.
        // UnpauseScene restores a scale of 1, not any earlier value.
        Time.timeScale = 0;
    }

    public void UnpauseScene()
    {
        SetPlayStateAllSoundBehaviours( true );
        Time.timeScale = 1;
    }

    void SetPlayStateAllSoundBehaviours( bool value )
    {
        List<KBehavior> behaviourList = null;
        foreach ( KSceneObject sceneObj in SceneObjects )
        {
            // Sound behaviors are found by class name and type-checked. Those with no audio data
            // or no source are skipped.
            behaviourList = sceneObj.GetBehaviorsByClassName( "KSoundBehavior" );
            foreach ( KBehavior kBehavior in behaviourList )
            {
                if ( kBehavior != null && kBehavior is KSoundBehavior )
                {
                    if ( ( kBehavior as KSoundBehavior ).CurrentAudioData != null && ((kBehavior as KSoundBehavior ).CurrentAudioData.Source != null) )
                    {
                        if ( value )
                        {
                            ( kBehavior as KSoundBehavior ).CurrentAudioData.Source.UnPause();
                        }
                        else
                        {
                            ( kBehavior as KSoundBehavior ).CurrentAudioData.Source.Pause();
                        }
                    }
                }
            }
        }
    }
}
