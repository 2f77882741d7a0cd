/*
 * Parses discovery tabs, each with a name, url and placement count, from an "objects" array. The
 * setters are internal, so code in the same assembly can change tabs after parsing.
 */
using System.Collections.Generic;
using WyrmTale;

namespace GalnoVo
{
    public class ApiDataTab
    {
        public string name { get; internal set; }
        public string url { get; internal set; }
        public int placementCount { get; internal set; }

		public ApiDataTab ()
		{
            name = string.Empty;
            url = string.Empty;
            placementCount = 0;
        }

		public static ApiDataTab Create(JSON jsonData)
		{
			var newTab = new ApiDataTab ();
			newTab.name = jsonData.ToString ("name");
            newTab.url = jsonData.ToString("url");
            // Reads placement_count as an int from the JSON.
            newTab.placementCount = jsonData.ToInt("placement_count");

            return newTab;
		}
        public static List<ApiDataTab> Create(string jsonString)
        {
            List<ApiDataTab> list = new List<ApiDataTab>();

            JSON data = new JSON();
            data.serialized = jsonString;
            var jList = data.ToArray<JSON>("objects");

            // Builds a tab for each array entry in order; an exception on any entry stops the
            // whole parse.
            foreach (var jsonData in jList)
            {
                var tab = ApiDataTab.Create(jsonData);
                list.Add(tab);
            }

            return list;
        }

        public override string ToString()
        {
            return "ApiDataTab:"
                    + "\n  name: " + name
                    + "\n  url: " + url
                    + "\n  placement_count: " + placementCount;
        }
    }
}
