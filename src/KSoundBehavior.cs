/*
 * Plays one sound clip through an AudioSource that AudioData creates lazily on first use. The clip
 * is requested from AssetsManager by the AudioUUID property, with a lookup by lowercased
 * behaviorName as a fallback. A non-empty SoundName must arrive within 0.5 s of setup. Otherwise
 * the behavior removes itself and its source. The first such name becomes behaviorName and
 * registers the volume, loop and group properties and actions. Actions set those properties, and
 * PropertyUpdated applies them to the source.
 */
using UnityEngine;
using GalnoVo;
using System.Collections;
using System.Collections.Generic;

public class KSoundBehavior : KBehavior
{
   /// <summary>
   /// CheckAudioClip requests the sound again whenever this differs from the current AudioUUID.
   /// </summary>
   public string lastUUID = string.Empty;

   private AudioClip clip;
   public AudioClip Clip
   {
      get
      {
         return this.clip;
      }

      // Assigning the clip also forces the AudioSource to exist, through the lazy AudioData
      // getter.
      set
      {
         this.clip = value;
         AudioData.Source.clip = this.clip;
      }
   }

   private bool nameConfirmed;
   private bool inited;

   private AudioData audioData;
   /// <summary>
   /// The first access adds an AudioSource and wraps it as Sfx; later accesses reuse it. Remove
   /// destroys that same source.
   /// </summary>
   private AudioData AudioData
   {
      get
      {
         if (this.audioData == null)
         {
            this.audioData = new AudioData(null, AudioData.Types.Sfx, false);
            this.audioData.Source = this.gameObject.AddComponent<AudioSource>();
            this.audioData.Source.clip = this.clip;
         }
			
         return this.audioData;
      }
   }
	
   public AudioData CurrentAudioData
   {
      get
      {
         return AudioData;
      }
   }
	
   protected override void BehaviorSetup()
   {
      //Basic Setup
      attributeMask = BehaviorAttribute.Sounds;
      behaviorName = "Sound Behavior";
      behaviorClassName = "KSoundBehavior";
      version = new int[] {2, 0, 0};

      AddCategoryIcon(behaviorName, "Behaviors/b_sound.png");
      KProperty uuidP = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "AudioUUID");
      uuidP.showInInspector = false;
      AddProperty("AudioUUID", uuidP);
      KProperty nameP = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "SoundName", string.Empty);
      nameP.showInInspector = false;
      AddProperty("SoundName", nameP);

      // At this point behaviorName is still "Sound Behavior", so the fallback lookup uses "sound
      // behavior".
      CheckAudioClip();
      StartCoroutine(Timeout());
   }

   /// <summary>
   /// Gives the SoundName property 0.5 s to be set before the behavior removes itself.
   /// </summary>
   private IEnumerator Timeout()
   {
      yield return new WaitForSeconds(0.5f);
      if (!this.nameConfirmed)
      {
         this.Remove();
      }
   }

   //Sound Property Setup
   private void InitWithTrueName()
   {
      Dictionary<string, object> trackslider = new Dictionary<string, object>();
      trackslider.Add("lowerBound", (float)0);
      trackslider.Add("upperBound", (float)100);
      trackslider.Add("stepSize", (float)1);

      var volumeGroupLists = new Dictionary<string, object>();
      volumeGroupLists.Add("listMembers", new string[] { AudioData.Types.Sfx.ToString(), AudioData.Types.Music.ToString() });

      var changeVolumeSliders = new Dictionary<string, object>();
      // Relative change range: negative values lower the volume and positive values raise it.
      changeVolumeSliders.Add("lowerBound", (float)-100);
      changeVolumeSliders.Add("upperBound", (float)100);
      changeVolumeSliders.Add("stepSize", (float)1);

      // Volume is a percent; PropertyUpdated divides it by 100 and clamps the result to 0–1.
      AddProperty("Volume", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_sound_volume", (float)100));
      AddProperty("Loop", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_sound_loop", false));
      AddProperty("Volume Group", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_volume_group", AudioData.Types.Sfx.ToString(), volumeGroupLists));

      AddAction("PlaySound", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_play_sound", null));
      AddAction("StopSound", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_stop_sound", null));
      AddAction("SetLoop", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_loop", false));
      AddAction("SetVolume", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_volume", (float)0, trackslider));
      AddAction("ChangeVolume", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_volume", (float)0, changeVolumeSliders));
      AddAction("ChangeVolumeOverTime", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_volume_over_time", (float)0, changeVolumeSliders));
      AddAction("SetVolumeGroup", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_play_set_volume_group", AudioData.Types.Sfx.ToString(), volumeGroupLists));

      CheckAudioClip();

      this.inited = true;
   }

   protected override void RuntimeToggledLogic()
   {
      if (!behaviorRunning)
      {
         this.AudioData.Source.Stop();
         this.CheckAudioClip();
      }
      else
      {
         CheckAudioClip();
      }
   }
   /// <summary>
   /// Returns an empty set when no AudioUUID has been assigned.
   /// </summary>
   public override HashSet<KAsset> AssetList()
   {
      string audioUUID = (string)GetProperty("AudioUUID").value;
      HashSet<KAsset> assets = new HashSet<KAsset>();
      if(audioUUID != null)
         assets.Add(new KAsset(audioUUID, KAsset.AssetType.Sound));

      return assets;
   }

   private void CheckAudioClip()
   {
      object audioUUIDObj = GetProperty("AudioUUID").value;
      string audioUUID = string.Empty;
      if (audioUUIDObj != null)
      {
         audioUUID = audioUUIDObj.ToString();
      }
      if (Clip == null)
      {
         // Fallback lookup by lowercased name, e.g. a SoundName of "Jump" looks up "jump".
         this.Clip = AudioManager.I.GetSoundByName(this.behaviorName.ToLower());
      }

      // Asks AssetsManager for the sound whenever the UUID changed or no clip is loaded yet, even
      // when the UUID is empty.
      if (!this.lastUUID.Equals(audioUUID) || Clip == null)
      {
         AssetsManager.I.GetSound(this, audioUUID);
      }


   }

   public override void PropertyUpdated(string propertyName)
   {
      switch (propertyName)
      {
         case "Loop":

            this.AudioData.Source.loop = bool.Parse(this.GetProperty("Loop").value.ToString());
            break;

         case "Volume":

            // Example: 150 gives 1.5, which is clamped to 1, and -20 is clamped to 0. Non-numeric
            // text makes float.Parse throw.
            this.AudioData.Source.volume = Mathf.Clamp01(float.Parse(this.GetProperty("Volume").value.ToString())/100f);
            break;

         case "Volume Group":

            // Enum.Parse throws for any text other than "Sfx" or "Music".
            this.AudioData.Type = (AudioData.Types)System.Enum.Parse(typeof(AudioData.Types), this.GetProperty("Volume Group").value.ToString());
            break;

			case "AudioUUID":
				CheckAudioClip();
				break;

			case "SoundName":
				// Only the first non-empty name counts, and later names are ignored. Setting
				// nameConfirmed stops Timeout from removing the behavior.
				if (!this.nameConfirmed && !string.IsNullOrEmpty(this.GetProperty("SoundName").value.ToString()))
				{
					this.behaviorName = this.GetProperty("SoundName").value.ToString();
					this.InitWithTrueName();
					this.nameConfirmed = true;
				}
				break;
      }
   }

   private IEnumerator DelayPropertyUpdated()
   {
      while (!this.nameConfirmed)
      {
         yield return null;
      }
   }

   // From / Actions ///

   public void ToggleSound()
   {
      if (this.AudioData.Source.isPlaying)
         this.StopSound();

      else
         this.PlaySound();
   }

   public void Remove()
   {
      Destroy(this.AudioData.Source);
      Destroy(this);
   }

   public void PlaySound()
   {
      // When no clip is loaded yet, DelayPlay waits one frame at a time until one is assigned,
      // then plays. It keeps waiting for as long as the clip stays null.
      if (Clip == null)
      {
         StartCoroutine(DelayPlay());
      }
      else
      {
         AudioData.Source.Play();
      }
   }

   	 private IEnumerator DelayPlay()
	 {
	 	 while (Clip == null)
	 		yield return null;
		
		 PlaySound();
	 }
	
   public void StopSound()
   {
      // Before InitWithTrueName the "Loop" property doesn't exist, so the stop is skipped
      // entirely.
      if (!this.inited)
      {
         return;
      }

      // Loop is cleared before Stop and then restored from the property, so the source keeps its
      // configured loop setting.
      this.AudioData.Source.loop = false;
      this.AudioData.Source.Stop();
      this.AudioData.Source.loop = bool.Parse(this.GetProperty("Loop").value.ToString());
   }

   public void SetLoop(bool b)
   {
      this.SetProperty("Loop", b);
   }

   public void SetVolume(float f)
   {
      this.SetProperty("Volume", f);
   }

   public void ChangeVolume(float f)
   {
      // The sum isn't clamped, e.g. 80 + 30 stores 110, but the source volume still clamps to 1.
      this.SetProperty("Volume", float.Parse(this.GetProperty("Volume").value.ToString()) + f);
   }

   public void ChangeVolumeOverTime(float f)
   {
      // Treats f as a change per second: f = 50 with deltaTime 0.02 adds 1.
      float val = f * Time.deltaTime;
      this.SetProperty("Volume", float.Parse(this.GetProperty("Volume").value.ToString()) + val);
   }

   public void SetVolumeGroup(string s)
   {
      this.SetProperty("Volume Group", s);
   }

}

/// <summary>
/// Plain holder pairing an AudioSource with its volume group and a loop flag. The constructor
/// stores its arguments unchecked, and KSoundBehavior assigns Source after construction.
/// </summary>
public class AudioData
{
	public AudioSource Source;
	public Types Type;
	public bool Loop;
	
	public enum Types
	{
		Sfx,
		Music
	}
	
	public AudioData(AudioSource source, Types type, bool loop)
	{
		this.Source = source;
		this.Type = type;
		this.Loop = loop;
	}
}
