// Stand-in host API, UI part (not Unity's; for the launcher and tests): click a button, type into a field, and print the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// Invokes onClick of the active button of that name, if it is enabled, interactable and
        /// not behind a CanvasGroup that blocks raycasts; otherwise prints why and returns false.
        /// </summary>
        public static bool Click(string name)
        {
            var found = FindActive(name);
            if (found.Count == 0)
            {
                Print("[host] cannot click " + name + ": no active object of that name");
                return false;
            }

            string why = null;
            foreach (var go in found)
            {
                var button = go.GetComponent<Button>();
                var reason = WhyNotClickable(button);
                if (reason == null)
                {
                    try
                    {
                        button.onClick.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    return true;
                }
                if (why == null) why = reason;
            }
            Print("[host] cannot click " + name + ": " + why);
            return false;
        }

        /// <summary>Sets the text of the active input field of that name, or of the one below it (a game's text input); onValueChanged fires.</summary>
        public static bool Type(string name, string text)
        {
            var found = FindActive(name);
            if (found.Count == 0)
            {
                Print("[host] cannot type into " + name + ": no active object of that name");
                return false;
            }

            foreach (var go in found)
            {
                var field = go.GetComponentInChildren<TMP_InputField>();
                if (field == null) continue;
                try
                {
                    field.text = text;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return true;
            }
            Print("[host] cannot type into " + name + ": it has no TMP_InputField");
            return false;
        }

        /// <summary>
        /// The screen as text: "scene: NAME", then the active objects that show something (texts,
        /// buttons, fields, images; game objects with a renderer with their position, rotation and
        /// whether hidden, a sprite's texture size and offset, a 3D label's text, whether a particle
        /// system plays, a trail's points), indented two spaces per level.
        /// </summary>
        public static string ScreenText()
        {
            var lines = new List<string>();
            lines.Add("scene: " + ActiveScene);
            foreach (var root in SceneRoots())
            {
                if (root != null && root.activeSelf) Describe(root, 0, lines);
            }
            return string.Join("\n", lines);
        }

        private static string WhyNotClickable(Button button)
        {
            if (button == null) return "it has no Button";
            if (!button.enabled) return "the button is not enabled";
            if (!button.IsInteractable()) return "the button is not interactable";
            for (var t = button.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return "a CanvasGroup on " + t.gameObject.name + " does not block raycasts";
                    if (group.ignoreParentGroups) break;
                }
            }
            return null;
        }

        /// <summary>Active-in-hierarchy objects of that name, depth first in scene order.</summary>
        private static List<GameObject> FindActive(string name)
        {
            var found = new List<GameObject>();
            foreach (var root in SceneRoots())
            {
                if (root != null && root.activeSelf) CollectActive(root, name, found);
            }
            return found;
        }

        private static void CollectActive(GameObject go, string name, List<GameObject> found)
        {
            if (go.name == name) found.Add(go);
            var t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i).gameObject;
                if (child.activeSelf) CollectActive(child, name, found);
            }
        }

        /// <summary>Adds the object's line (if it is a root, or it or a descendant shows something) and its children's.</summary>
        private static void Describe(GameObject go, int depth, List<string> lines)
        {
            int at = lines.Count;
            var t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i).gameObject;
                if (child.activeSelf) Describe(child, depth + 1, lines);
            }

            var shown = WhatItShows(go);
            // Root objects always show, so the screen tells which objects the scene has active.
            if (shown == null && lines.Count == at && depth > 0) return;
            lines.Insert(at, new string(' ', depth * 2) + go.name + (shown ?? ""));
        }

        private static readonly List<Func<GameObject, string>> notes = new List<Func<GameObject, string>>();

        /// <summary>Adds what the note gives for an object (null for nothing) to its line of the screen text.</summary>
        public static void RegisterScreenNote(Func<GameObject, string> note) { notes.Add(note); }

        /// <summary>What follows the name on the object's line, or null when it shows nothing.</summary>
        private static string WhatItShows(GameObject go)
        {
            var sb = new StringBuilder();

            var field = go.GetComponent<TMP_InputField>();
            var button = go.GetComponent<Button>();
            var text = go.GetComponent<TMP_Text>();
            if (field != null)
            {
                sb.Append(field.enabled && field.IsInteractable() ? " [field] " : " [field, disabled] ");
                sb.Append(Quote(field.text));
            }
            else if (button != null)
            {
                sb.Append(button.enabled && button.IsInteractable() ? " [button]" : " [button, disabled]");
            }
            else
            {
                var image = go.GetComponent<Image>();
                var raw = go.GetComponent<RawImage>();
                var sprite = go.GetComponent<SpriteRenderer>();
                if (image != null && image.enabled && image.sprite != null)
                {
                    sb.Append(" [image" + NameOf(image.sprite, image.sprite.texture) + "]");
                }
                else if (raw != null && raw.enabled && raw.texture != null)
                {
                    sb.Append(" [image" + NameOf(raw.texture, null) + "]");
                }
                else if (sprite != null && sprite.enabled && sprite.sprite != null && sprite.sprite.texture != null)
                {
                    var texture = sprite.sprite.texture;
                    var offset = sprite.m_Material != null ? sprite.m_Material.GetVector("_Offset") : new Vector4();
                    sb.Append(" [sprite " + texture.width + "x" + texture.height + (offset.x == 0f && offset.y == 0f ? "" :
                        string.Format(CultureInfo.InvariantCulture, ", offset ({0:0.00}, {1:0.00})", offset.x, offset.y)) + "]");
                }
            }

            // World objects show where they are and their rotation (whole degrees, when not 0) when
            // a renderer of theirs is enabled, or with " [hidden]" when all are disabled (lines
            // aside); a 3D label's text shows only when drawn.
            bool worldText = text is TextMeshPro;
            var renderers = go.GetComponents<Renderer>();
            bool drawn = Array.Exists(renderers, r => r.enabled);
            bool hidden = !drawn && Array.Exists(renderers, r => !(r is LineRenderer));
            if ((!(go.transform is RectTransform) || worldText) && (drawn || hidden))
            {
                var p = go.transform.position;
                sb.Append(string.Format(CultureInfo.InvariantCulture, " @({0:0.00}, {1:0.00})", p.x, p.y));
                int rot = (int)Math.Round(go.transform.eulerAngles.z) % 360;
                if (rot != 0) sb.Append(" rot " + rot);
                if (hidden) sb.Append(" [hidden]");
            }

            if (text != null && text.enabled && field == null && (drawn || !worldText))
            {
                var visible = text.VisibleText;
                if (visible.Length > 0) sb.Append(": " + Quote(visible));
            }

            var effect = go.GetComponent<ParticleSystem>();
            if (effect != null)
            {
                int order = effect.GetComponent<Renderer>().sortingOrder;
                if (order != 0) sb.Append(" [order " + order + "]");
                sb.Append(effect.isPlaying && effect.emission.enabled ? " [effect playing]" : " [effect stopped]");
            }
            var trail = go.GetComponent<TrailRenderer>();
            if (trail != null && trail.positionCount > 0) sb.Append(" [trail " + trail.positionCount + " points]");

            foreach (var note in notes)
            {
                sb.Append(note(go));
            }

            return sb.Length > 0 ? sb.ToString() : null;
        }

        private static string NameOf(Object first, Object second)
        {
            if (first != null && !string.IsNullOrEmpty(first.name)) return " " + first.name;
            if (second != null && !string.IsNullOrEmpty(second.name)) return " " + second.name;
            return "";
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n") + "\"";
        }
    }
}
