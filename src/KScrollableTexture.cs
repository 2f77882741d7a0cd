/*
 * Scrolls the textures of sprites by moving a "_Offset" vector on each renderer's material every
 * frame. The offset grows while the behavior runs and "Active" is true, and is set back to zero
 * otherwise. The renderer list is gathered 0.1 s after setup, and Update does nothing until then.
 * Actions only change the Active, ScrollSpeed and ScrollDirection properties, which Update reads
 * every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class KScrollableTexture : KBehavior
{
   /// <summary>
   /// Null until DelayInit fills it; Update checks for that before doing anything.
   /// </summary>
   private List<SpriteRenderer> renderers;

   public KScrollableTexture()
   {

   }

   protected override void BehaviorSetup()
   {

      behaviorName = "Scrollable Texture";
      attributeMask = BehaviorAttribute.AdditionalFunctionality;
      behaviorClassName = "KScrollableTexture";
      version = new int[] { 2, 0, 0 };

      AddCategoryIcon(behaviorName, "Behaviors/b_scrollable.png");


      Dictionary<string, object> angleProps = new Dictionary<string, object>();
      angleProps.Add("units", "degrees");

      Dictionary<string, object> speedProps = new Dictionary<string, object>();
      speedProps.Add("lowerBound", (float)0);
      speedProps.Add("upperBound", (float)10);
      // Speed ranges from 0 to 10 units per second in steps of 0.01.
      speedProps.Add("stepSize", (float).01);
      speedProps.Add("units", "m/s");

      AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
      AddProperty("ScrollSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_scrolltexture_speed", (float)0, speedProps));
      AddProperty("ScrollDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_scrolltexture_direction", (float)0, angleProps));

      AddAction("ChangeScrollSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_scrolltexture_speed", 6f, speedProps));
      AddAction("ChangeScrollDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_change_scrolltexture_direction", 6f, speedProps));

      AddAction("StopScroll", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_stop_scrolltexture"));
      AddAction("StartScroll", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_start_scrolltexture"));
      AddAction("ChangeScrollSpeedOverTime", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_change_srolltexture_speed_over_time", 6f));

      StartCoroutine(DelayInit());
   }

   private IEnumerator DelayInit()
   {
      yield return new WaitForSeconds(.1f);
      renderers = this.GetComponentsInChildren<SpriteRenderer>().ToList();
      // GetComponentsInChildren already includes this object, so its own renderer is added only
      // when it is not listed yet, and is scrolled once per frame.
      renderers.AddRange(this.GetComponents<SpriteRenderer>().Except(renderers));
   }

   void Update()
   {
      if (renderers == null)
         return;

      // While stopped, every usable renderer's offset is reset every frame, so a restart always
      // scrolls from zero.
      if (!behaviorRunning || !(bool) GetProperty("Active").value)
      {
         foreach (SpriteRenderer sprite in renderers)
         {
            // Skips renderers that have been destroyed or that have no sprite texture to scroll.
            if (sprite == null || sprite.sprite == null || sprite.sprite.texture == null)
               continue;

            sprite.material.SetVector("_Offset", new Vector4(0, 0, 0, 0));
         }
        
         return;
      }

      if (behaviorRunning && (bool)GetProperty("Active").value)
      {
         float dir = (float)GetProperty("ScrollDirection").value;
         float speed = (float)GetProperty("ScrollSpeed").value;

         // Turns the angle in degrees about Z into a unit vector: 0° gives (1, 0) and 90° gives
         // (0, 1).
         Vector3 dirV = Quaternion.AngleAxis(dir, Vector3.forward) * Vector3.right;

         if (this.gameObject.name.Equals("png 2"))
            Debug.Log(renderers.Count);

         foreach (SpriteRenderer sprite in renderers)
         {
            if (sprite == null || sprite.sprite == null || sprite.sprite.texture == null)
               continue;

            // The offset is moved opposite dirV and keeps accumulating with no wrap. Example:
            // speed 2, direction 0° and deltaTime 0.5 lower x by 1.
            sprite.material.SetVector("_Offset", new Vector4(sprite.material.GetVector("_Offset").x + (-dirV.x * speed * Time.deltaTime),
                                                               sprite.material.GetVector("_Offset").y + (-dirV.y * speed * Time.deltaTime),
                                                               0,
                                                               0));
         }
      }
   }

   #region Behavior Actions

   public void ChangeScrollSpeed(float f)
   {
      SetProperty("ScrollSpeed", f);
   }

   public void ChangeScrollDirection(float f)
   {
      SetProperty("ScrollDirection", f);
   }

   /// <summary>
   /// Treats f as a percent per second, scaled by this frame's deltaTime. Example: f = 100 with
   /// deltaTime 0.02 adds 0.02. The result is not clamped to the slider range.
   /// </summary>
   public void ChangeScrollSpeedOverTime(float f)
   {
      float percentValue = (f / 100) * Time.deltaTime;
      float newSpeed = (float)GetProperty("ScrollSpeed").value + percentValue;
      SetProperty("ScrollSpeed", newSpeed);
   }

   public void StopScroll()
   {
      SetProperty("Active", false);
   }

   public void StartScroll()
   {
      SetProperty("Active", true);
   }

   #endregion
}
