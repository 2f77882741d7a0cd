#pragma warning disable 0964

namespace GalnoVo
{
    using UnityEngine;

    /// <summary>
    /// This data structure is a list of header stream tags with the data at the end of the stream.
    /// jalbevikHeader field from ApiResultData.  The actual jalbevik data is in rawData.
    /// the jalbevikHeader can be used for navigating through the jalbevik info in rawData.
    /// like the next or previous branch start and end of a branch.  The jalbevik header
    /// allows more control of how we parse the jalbevik/game data.
    /// When uploading a file of exising jalbevik or game to the server add the jalbevikHeader as the first
    /// entry in the list and the jalbevik data as the second entry in the list.
    /// </summary>
    public class ApiDataJalbevik
    {
        /// <summary>is remix</summary>
        public bool isRemix;

        /// <summary>remix source</summary>
        public string remixSource;

        /// <summary>Construct an empty Jalbevik Data object.</summary>
        public ApiDataJalbevik()
        {
            // The header stays null until a Create method sets it, and ToString reads it, so an
            // object built only by this constructor cannot be printed.
            this.header = null;
            this.data = string.Empty;
            this.remixSource = string.Empty;
        }

        /// <summary>the header to the jalbevik/game file</summary>
        /// <returns>file header</returns>
        public ApiDataJalbevikHeader header { get; set; }

        /// <summary>the jalbevik/game file</summary>
        /// <returns>game/jalbevik file</returns>
        public string data { get; set; }

        //
        // static methods
        //

        /// <summary>Create an Api Data with the header and array of jalbevik info</summary>
        /// <param name="jsonData">all jalbevik header and the .jalbevik data all stored in JSON format.</param>
        /// <returns>The Api Data</returns>
        public static ApiDataJalbevik Create(WyrmTale.JSON jsonData)
        {
            //
            // get the data
            //

            ApiDataJalbevik apiData = new ApiDataJalbevik();
            // The header and the file body are both read from the same JSON object.
            apiData.header = ApiDataJalbevikHeader.Create(jsonData);
            // The game file is kept as the string form of the "app_data" field, not parsed further
            // here.
            apiData.data = jsonData.ToString("app_data");

            //
            // return
            //

            return apiData;
        }

        /// <summary>Parses in serialized JSON into ApiDataJalbevik.</summary>
        /// <param name="jsonString">serialized JSON containing all jalbevik data and headers</param>
        /// <returns>The Api Data</returns>
        public static ApiDataJalbevik Create(string jsonString)
        {
            //
            // get the data
            //

            var jsonData = new WyrmTale.JSON();
            // The string must hold an "objects" array with at least one entry.
            jsonData.serialized = jsonString;
            WyrmTale.JSON[] allObjects = jsonData.ToArray<WyrmTale.JSON>("objects");
            // Only the first entry is used; any further entries are ignored.
            var apiData = Create(allObjects[0]);

            //
            // return
            //

            return apiData;
        }

        /// <summary>Create an Api Data with the header and array of jalbevik info</summary>
        /// <param name="header">all jalbevik headers.</param>
        /// <returns>The Api Data</returns>
        public static ApiDataJalbevik Create(ApiDataJalbevikHeader header)
        {
            //
            // get the data
            //

            ApiDataJalbevik apiData = new ApiDataJalbevik();
            // The caller's header object is stored as given.
            apiData.header = header;
            // A null body marks a header-only object, unlike the empty string set by the
            // constructor.
            apiData.data = null;

            //
            // return
            //

            return apiData;
        }

        /// <summary>to string, shortcut</summary>
        /// <returns>string representing the ApiDataJalbevik</returns>
        public override string ToString()
        {
            // Needs a non-null header; data may be null or empty and then prints as nothing.
            return "ApiDataJalbevik:\n" + this.header.ToString() + "\n  data: " + this.data;
        }
    }
}
