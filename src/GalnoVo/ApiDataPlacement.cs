/*
 * Reads one placement's linked item text and href from its nested "jalbevik" object.
 * InitJalbevikHeader later attaches a matching ApiDataJalbevikHeader from a separately fetched
 * list. The href is the join key: a header's url must equal it exactly.
 */
using System.Collections.Generic;
using WyrmTale;

namespace GalnoVo
{
    public class ApiDataPlacement
    {
        public string jalbevikText { get; private set;}
		public string jalbevikHref { get; private set; }
		public ApiDataJalbevikHeader jalbevikHeader { get; private set; }

		public ApiDataPlacement ()
		{
			jalbevikText = string.Empty;
			jalbevikHref = string.Empty;
			jalbevikHeader = null;
		}

		/// <summary>
		/// Leaves jalbevikHeader null; only InitJalbevikHeader sets it.
		/// </summary>
		public static ApiDataPlacement Create(JSON jsonData)
		{
			var data = new ApiDataPlacement ();

			var jJalbevik = jsonData.ToJSON ("jalbevik");

			data.jalbevikText = jJalbevik.ToString ("text");
			data.jalbevikHref = jJalbevik.ToString ("href");

			return data;
		}

		public static List <ApiDataPlacement> Create(string jsonString)
		{
			List <ApiDataPlacement> list = new List<ApiDataPlacement> ();

			JSON data = new JSON ();
			data.serialized = jsonString;
			// No per-item catch here, so one bad entry makes the whole parse throw.
			var jList = data.ToArray<JSON> ("objects");
			foreach (var jsonData in jList) 
			{
				var jalbevikPlacementData = ApiDataPlacement.Create (jsonData);
				list.Add(jalbevikPlacementData); 
			}

			return list;
		}

        /// <summary>
        /// The first header whose url equals jalbevikHref wins. With no match, the current
        /// jalbevikHeader, null after Create, is left unchanged.
        /// </summary>
        public void InitJalbevikHeader(List<ApiDataJalbevikHeader> jalbevikHeaderList)
        {
            foreach (var header in jalbevikHeaderList)
            {
                if (header.url == jalbevikHref)
                {
                    jalbevikHeader = header;
                    break;
                }
            }
        }

		public override string ToString ()
		{
			return  "ApiDataPlacement:"
					+ "\n  jalbevikText: " + jalbevikText
					+ "\n  jalbevikHref: " + jalbevikHref;
		}
    }
}
