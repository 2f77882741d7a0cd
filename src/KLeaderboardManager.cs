/*
 * Keeps one child object named "Leaderboard", registered in the environment's object list, which
 * holds at most one leaderboard behavior. AddLeaderboard creates the behavior on demand, and
 * InitParams fills it from saved JSON. DoAwake must run first.
 */
using WyrmTale;
using UnityEngine;
using HGL;

/// <summary>
/// Singleton class derived from <see cref="LocalSingletonBehaviour"/>.
/// Manages the leaderboard object and its behavior.
/// </summary>
public class KLeaderboardManager : LocalSingletonBehaviour<KLeaderboardManager> {
    private GameObject leaderboardGameObject;
    private KObject leaderboardObject;
    /// <summary>
    /// This is null until AddLeaderboard or JSON loading sets it, and RemoveLeaderboard clears it.
    /// </summary>
    public KLeaderboardBehavior leaderboardBehavior { get; private set; }

    // Init this instance
    public override void DoAwake() {
        this.leaderboardGameObject = new GameObject ();
        this.leaderboardGameObject.transform.SetParent(this.transform);
        this.leaderboardGameObject.name = "Leaderboard";
        this.leaderboardObject = this.leaderboardGameObject.AddComponent<KObject> ();
        KBaseEnviromentManager.GetInstance().GameObjects.Add (this.leaderboardObject);
    }

    public void InitParams (JSON parameters )
    {
        AddParamsFromJSON( parameters );
    }

    public KLeaderboardBehavior AddLeaderboard()
    {
        // Repeated calls return the same behavior instead of adding another.
        if ( leaderboardBehavior == null )
        {
            leaderboardBehavior = this.leaderboardObject.AddBehavior(
                 "KLeaderboardBehavior",
                string.Empty ) as KLeaderboardBehavior;
        }
        return leaderboardBehavior;
    }

    /// <summary>
    /// Removes the leaderboard behavior.
    /// </summary>
    public void RemoveLeaderboard() {
        // The cached field is cleared so that AddLeaderboard adds a new one.
        this.leaderboardObject.RemoveBehavior ("Leaderboard");
        leaderboardBehavior = null;
    }

    /// <summary>
    /// Initiates the leaderboard behavior with data from a given JSON.
    /// </summary>
    /// <param name="param">Param.</param>
    private void AddParamsFromJSON( JSON param) {
            JSON[] data = param.ToArray<JSON> ("Behavior Properties");
            string version = param.ToString ("Version");

            string bClassName = param.ToString ("Behavior Class Name");
            string bName = param.ToString ("Behavior Name");

            // A "Version" such as "1.2" becomes [1, 2]. A part that is not an integer makes
            // int.Parse throw.
            string[] versionSplit = version.Split (new char[] {
                '.'
            });
            int[] intVersion = new int[versionSplit.Length];
            for (int i = 0; i < versionSplit.Length; i++) {
                intVersion [i] = int.Parse (versionSplit [i]);
            }
            // An existing behavior is reused and only its properties are overwritten. Otherwise
            // the JSON-named class is added, and the as-cast gives null if that class is not a
            // leaderboard behavior.
            if (this.leaderboardObject.GetComponent<KLeaderboardBehavior> () != null) {
                leaderboardBehavior = this.leaderboardObject.GetComponent<KLeaderboardBehavior> ();
            } else {
                leaderboardBehavior = this.leaderboardObject.AddBehavior (bClassName, bName) as KLeaderboardBehavior;
            }
            leaderboardBehavior.SetPropertiesToJSON (data, intVersion);
    }
}
