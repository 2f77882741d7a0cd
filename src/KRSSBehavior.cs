/*
 * Fetches an RSS feed from the URL property, parses each item's title and description into a list,
 * and shows the current item in two chosen label objects. UpdateRSS stores the URL, resets the
 * counter and, unless a fetch is already running, starts the RetrieveRSSCR coroutine. That
 * coroutine downloads the text and passes it to ReadXML, which rebuilds postItems and refreshes
 * the labels through OnPostList and PropertyUpdated. NextItem moves counter forward with
 * wraparound and refreshes the labels the same way. Starting the behavior triggers a fetch, and
 * stopping it drops the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class KRSSBehavior : KBehavior {

  /// <summary>
  /// Index into postItems of the item being shown; UpdateRSS and ReadXML reset it to 0.
  /// </summary>
  public int counter;
  /// <summary>
  /// True from the start of a fetch until the download fails or ReadXML runs; while it is true,
  /// UpdateRSS only stores the URL and resets counter.
  /// </summary>
  public bool busy;
  /// <summary>
  /// Holds PostItem entries in feed order; null before the first parse and again after the behavior
  /// is stopped.
  /// </summary>
  public ArrayList postItems;

  public float timer = 300f;
	
	#region BEHAVIOR METHODS
	/// <summary>
	/// Registers the Name and URL text properties, two list properties filtered to scene objects
	/// with KLabelBehavior (allowNone lets either stay empty), and the UpdateRSS and NextItem
	/// actions.
	/// </summary>
	protected override void BehaviorSetup() {
		attributeMask = BehaviorAttribute.AdditionalFunctionality;
		
		behaviorName = "RSS";
		behaviorClassName = "KRSSBehavior";
		version = new int[]{2,0,0};
	  
		AddCategoryIcon(behaviorName, "Behaviors/b_rss.png");
		
		KProperty behaviorNameKP = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "Name", behaviorName);
		AddProperty("Name", behaviorNameKP);
	    
	  KProperty urlKP = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "URL", "http://blog.newsfeed.example/rss");
	  AddProperty("URL", urlKP);
	  
	  Dictionary<string, object> labelFilterDict = new Dictionary<string, object>();
		labelFilterDict.Add("allowNone", true);
		labelFilterDict.Add("filter", "KLabelBehavior");
    labelFilterDict.Add("useSceneObjects", true);
    
    KProperty labelTitleKP = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "Item Title", null, labelFilterDict);
	  AddProperty("ItemTitle", labelTitleKP);
	  KProperty labelPostKP = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "Item Post", null, labelFilterDict);
	  AddProperty("ItemPost", labelPostKP);

		AddAction("UpdateRSS", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "Update RSS"));
		AddAction("NextItem", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "Next Item"));
	}
	
	public override void PropertyUpdated(string propertyName) {
		if (!behaviorRunning) {
			return;
		}
	  // Both labels read postItems[counter]; counter is reset to 0 on each update and new list and
	  // wrapped by NextItem, so it stays within the list.
	  if ( ((KObject) GetProperty("ItemTitle").value) != null && postItems != null) {
		  KObject obj = (KObject)GetProperty("ItemTitle").value;
      // The label component is looked up on each call, so changing the chosen object takes effect
      // on the next refresh.
      KLabelBehavior label = (KLabelBehavior)obj.transform.gameObject.GetComponent("KLabelBehavior");
  		if (postItems.Count > 0) {
	      PostItem item = (PostItem) postItems[counter];
        label.SetText(item.title);
      }
	  }
	  if ( ((KObject) GetProperty("ItemPost").value) != null && postItems != null) {
		  KObject obj = (KObject)GetProperty("ItemPost").value;
      KLabelBehavior label = (KLabelBehavior)obj.transform.gameObject.GetComponent("KLabelBehavior");
  		if (postItems.Count > 0) {
	      PostItem item = (PostItem) postItems[counter];
        label.SetText(item.post);
      }
	  }
	}
	
	/// <summary>
	/// Advances with wraparound: with 3 items counter goes 0, 1, 2, 0. With an empty list it goes
	/// to 1 and straight back to 0. Does nothing before any list exists.
	/// </summary>
	public void NextItem() {
	  if (postItems != null) {
  	  counter ++;
  	  if (counter >= postItems.Count) { counter = 0; }
  	  PropertyUpdated(null);
  	}
	}
	
	private string htmlUnescape(string vs) {
    vs = System.Text.RegularExpressions.Regex.Replace(vs, "/&quot;/g", "'");
    vs = System.Text.RegularExpressions.Regex.Replace(vs, "/&#39;/g", "\"");
    vs = System.Text.RegularExpressions.Regex.Replace(vs, "/&lt;/g", "<");
    vs = System.Text.RegularExpressions.Regex.Replace(vs, "/&gt;/g", ">");
    vs = System.Text.RegularExpressions.Regex.Replace(vs, "/&amp;/g", "&");
    return vs;
	}
	
	protected override void RuntimeToggledLogic() {
	  if (behaviorRunning) {
      // Concatenating with "" turns a null URL into an empty string before the fetch.
      UpdateRSS("" + (string) GetProperty("URL").value);
    }
    else {
      postItems = null;
    }
    Reset();
	}

	private void Reset () {

	}

  /// <summary>
  /// If a fetch is already running, no second coroutine starts, and the running one keeps the
  /// address it was started with.
  /// </summary>
  public void UpdateRSS(string url) {
    counter = 0;
    SetProperty("URL",url);
    if (busy) {return;}
    busy = true;
    StartCoroutine("RetrieveRSSCR", (string) GetProperty("URL").value);
  }

  /// <summary>
  /// Yields until the WWW download finishes. On an error it clears busy and stops, leaving the
  /// current list untouched; otherwise it parses the body text.
  /// </summary>
  public IEnumerator RetrieveRSSCR(string addr){
    var www = new WWW(addr);
    yield return www;
    if (!string.IsNullOrEmpty(www.error)) {
      busy = false;
      yield break;
    }
    ReadXML(www.text);
  }

  /// <summary>
  /// Called once parsing is done; passing no property name refreshes both labels from the new list.
  /// </summary>
  public void OnPostList() {
    PropertyUpdated(null);
  }

  /// <summary>
  /// Removes every "&amp;#...;" reference: "x&amp;#123;y" becomes "xy". If an "&amp;#" has no later
  /// semicolon, the loop stops and leaves that text and everything after it as it is.
  /// </summary>
  private string StripCharacterReferences(string st) {
    int refStart = st.IndexOf("&#");
    while (refStart != -1) {
      var sub = st.Substring(refStart);
      int semicolonOffset = sub.IndexOf(";");
      if (semicolonOffset == -1) { break; }
      st = st.Substring(0,refStart)+st.Substring(refStart+(semicolonOffset+1));
        refStart = st.IndexOf("&#");
    }
    return st;
  }
	
  public void ReadXML(string xmlString) {

    // busy is cleared before parsing, so an exception thrown by the reader still lets a later
    // UpdateRSS start a new fetch.
    busy = false;

    postItems = new ArrayList();
    counter = 0;

    // Create the XmlReader object.
    using (XmlReader reader = XmlReader.Create(new StringReader(xmlString))) {

      while (reader.Read()) {

        switch (reader.NodeType) {
          case XmlNodeType.Element:
            if (reader.Name == "item") {
                // The title and then the description are found by name among the item's children;
                // the description's text content is read and then stripped of character references.
                reader.ReadToDescendant("title");
                var title = reader.ReadInnerXml();
                // After ReadInnerXml the reader has moved past the title, so the description is
                // searched for among the following siblings unless the reader already stands on
                // it.
                if (reader.Name != "description") { reader.ReadToNextSibling("description"); }
                string post = reader.ReadElementContentAsString();
                postItems.Add(new PostItem(title, StripCharacterReferences(post)));
              break;
            }
            break;
          case XmlNodeType.Text:
            break;
          case XmlNodeType.EndElement:
            break;
         }
      }
      busy = false;
      OnPostList();
    }
    busy = false;
  }

	#endregion BEHAVIOR METHODS

  private class PostItem {
    public string title;
    public string post;

    public PostItem(string title, string post) {
        this.title = title;
        this.post = post;
    }
  }
}
