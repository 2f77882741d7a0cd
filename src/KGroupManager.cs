using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Object group is a group of <see cref="KObject"/> which have <see cref="KGroupBehavior"/> attached.
/// </summary>
public class KObjectGroup
{
    /// <summary>
    /// Owner and members are matched by this ID: the owner stores it as GroupOwnerID and each
    /// member as GroupID.
    /// </summary>
    public string groupID;                  // Unique ID identifying this group, this is specified in objects in this group that contain a KGroupBehavior
    public int groupDepthIndex;             // Group unique world space depth Index
    public List<KObject> groupObjects;      // Group KObjects
    public GameObject parent;               // Parent game object
}

public class KGroupManager
{
    private List<KObjectGroup> groupList;    // Groups in the environment

    #region Base Functions

	/// <summary>
	/// Initializes the group list
	/// </summary>
	private void Start()
    {
        // Start runs only if something calls it, since this class is no MonoBehaviour; other entry
        // points call ClearAllGroups themselves when the list is null.
        ClearAllGroups();   // Deletes any pre-existing groups and reinitializes
    }

    /// <summary>
    /// Debug function that prints out the groups currently in memory
    /// </summary>
    /// <returns>Text listing the groups and their children</returns>
    public string DebugListGroups()
    {
        string outString = string.Empty;

        // First list group owner IDs
        foreach ( KObjectGroup kog in groupList )
        {
            outString += "GroupOwnerID: " + kog.groupID + " ";

            int count = 0;
            foreach ( KObject kob in kog.groupObjects )
            {
                KGroupBehavior kgb = kob.GetComponent<KGroupBehavior>();
                if ( kgb != null )
                {
                    string gID = (string)( kgb.GetProperty( "GroupID" ).value );
                    outString += "    Child" + count + " groupID: " + gID + "\n";
                }
                count++;
            }
        }

        return outString;
    }

    public void AddGroupToGroupList( KObjectGroup kog )
    {
        if ( !groupList.Contains( kog ) )
        {
            groupList.Add( kog );

            // The text is built but not used; this just lists the groups in memory.
            DebugListGroups();
        }
    }

    /// <summary>
    /// Recreates group list from objects containing KGroupBehavior.
    /// This is normally called after creating / loading a saved game.
    /// </summary>
    public void RecreateGroups()
    {
        DebugListGroups();

        List<KObject> gameObjects = KBaseEnviromentManager.GetInstance().GameObjects;

        foreach ( KObject kob in gameObjects )
        {
            KBaseBehavior bb = kob.GetComponent<KBaseBehavior>();

            if ( bb != null )
            {
                if ( bb.IsGroupOwner() )
                {
                    bb = kob.GetComponent<KBaseBehavior>();
                    if ( bb != null )
                    {
                        string groupOwnerID = (string)bb.GetProperty( "GroupOwnerID" ).value;
                        if ( groupOwnerID != null )
                        {
                            KObjectGroup group = GroupForGroupID( groupOwnerID );
                            if (group == null )
                            { 
                                // Create group and add group owner
                                string name = kob.gameObject.name;
                                group = new KObjectGroup();
                                group.parent = kob.gameObject;
                                group.groupID = groupOwnerID;
                                // The loaded owner object becomes the group parent and is placed
                                // under the scene root.
                                group.parent.transform.parent = KBaseEnviromentManager.GetInstance().rootObject.transform;
                                group.parent.name = name;
                                group.groupObjects = new List<KObject>();
                                groupList.Add( group );
                            }

                            if ( kob.gameObject.GetComponent<Collider2D>() != null )
                            {
                                // The owner's own collider is turned off so it does not cover its
                                // members; group colliders are built separately.
                                kob.gameObject.GetComponent<Collider2D>().enabled = false;
                            }

                            // Every scene object is scanned for members with this ID, so loading
                            // costs owners × objects.
                            foreach ( KObject candidate in gameObjects )
                            {
                                KGroupBehavior candidateGroupBehavior = candidate.GetComponent<KGroupBehavior>();
                                if ( candidateGroupBehavior != null )
                                {
                                    string candidateGroupID = (string)candidateGroupBehavior.GetProperty( "GroupID" ).value;
                                    if ( candidateGroupID != null && groupOwnerID.Equals( candidateGroupID ) )
                                    {
                                        // The scale is kept across reparenting, since AddToGroup
                                        // changes the parent.
                                        Vector3 scale = candidate.gameObject.transform.localScale;
                                        AddToGroup( group, candidate );
                                        candidate.gameObject.transform.localScale = scale;
                                    }
                                }
                            }

                            foreach ( KBehavior cb in kob.Behaviors )
                            {
                                // Owner behaviors are told to refresh after the members are
                                // attached.
                                cb.PropertiesUpdated();
                            }
                        }
                    }
                }
            }
            DebugListGroups();
        }
    }

    /// <summary>
    /// Creates an empty object group.
    /// </summary>
    /// <param name="groupID">Optional ID to use for the group. Mostly needed when
    /// loading saved games.</param>
    /// <returns>New group</returns>
    public KObjectGroup CreateGroup( string groupID = null )
    {
        KObjectGroup kog = new KObjectGroup();

        // Names count from the current list size, so after deletions two groups can share a name;
        // the ID is what sets them apart.
        string name = "Group " + ( groupList.Count + 1 );
        GameObject go = new GameObject();

        // Without a given ID, the instance ID of the new parent object serves as a unique ID for
        // this session.
        string newGroupID = groupID != null ? groupID : go.GetInstanceID().ToString();

        KSceneObject ownerObject = go.AddComponent<KSceneObject>();

        ownerObject.Name = name;
        List<KObject> gameObjects = KBaseEnviromentManager.GetInstance().GameObjects;
        gameObjects.Add( ownerObject );

        KBaseBehavior gameObjectBehavior = go.GetComponent<KBaseBehavior>();
        if ( gameObjectBehavior != null )
        {
            gameObjectBehavior.SetProperty( "GroupOwnerID", newGroupID );
        }

        kog.parent = go;
        kog.groupID = newGroupID;
        kog.parent.transform.parent = KBaseEnviromentManager.GetInstance().rootObject.transform;
        kog.parent.transform.localScale = Vector3.one;

        kog.parent.name = name;
        kog.groupObjects = new List<KObject>();

        // Assumes adding KSceneObject also adds a Collider2D; the parent's own collider starts
        // off.
        go.GetComponent<Collider2D>().enabled = false;

        return kog;
    }

    /// <summary>
    /// Groups a number of objects
    /// </summary>
    /// <param name="objsToGroup">Objects to group.</param>
    public KObjectGroup GroupObjects( List<KObject> objsToGroup )
    {
        // CreateGroup does not register the group itself; each caller adds it to groupList.
        KObjectGroup kog = CreateGroup( null );

        groupList.Add( kog );

        foreach ( KObject kob in objsToGroup )
        {
            // Each add skips saving; one delayed save covers the whole batch, and none happens
            // while loading.
            AddToGroup( kog, kob, false );
        }

        if ( !KSavedStateManager.GetInstance().IsLoading )
        {
            KSavedStateManager.GetInstance().SaveWithDelay();
        }

        return kog;
    }

    #endregion

    #region Add To Group

    /// <summary>
    /// Add one object to a group
    /// </summary>
    /// <param name="group">Group.</param>
    /// <param name="kob">Kob.</param>
    public void AddToGroup( KObjectGroup group, KObject kob, bool serialize = true )
    {
        // Consistency check
        if ( group == null || group.parent == null || group.groupObjects == null )
        {
            // Invalid group
            return;
        }

        KSceneObject sceneObj = (KSceneObject)kob;
        // Grouping strips the object's class and non-base behaviors; this cannot be undone by
        // ungrouping.
        sceneObj.Class = null;
        sceneObj.RemoveNonbaseBehaviors();

        // Add to object to group handling
        group.groupObjects.Add( kob );
        // Reparenting under the group parent makes moving the parent move the whole group.
        kob.transform.parent = group.parent.transform;
        KGroupBehavior kgb = (KGroupBehavior)kob.GetBehaviorByClassName( "KGroupBehavior" );
        if ( kgb == null )
        {
            // A member without a group behavior gets one so GroupedTo can store the group ID on
            // it.
            kgb = (KGroupBehavior)kob.AddBehavior( "KGroupBehavior", "" );
        }

        if ( kgb != null )
        {
            kgb.GroupedTo( group );
        }

        // The center is recomputed after every add, so the parent stays centered on its members.
        RecalculateCenterPointForGroup(group);

        if ( serialize && !KSavedStateManager.GetInstance().IsLoading )
        {
            KSavedStateManager.GetInstance().SaveState();
        }
        DebugListGroups();
    }

    /// <summary>
    /// Recalculates the group center point this object is in
    /// </summary>
    /// <param name="someObj"></param>
    public void RecalculateCenterPointForGroupWithGameObject(GameObject someObj)
    {
        KObjectGroup kog = GroupForGameObject(someObj);

        if (kog != null)
        {
            RecalculateCenterPointForGroup(kog);
        }
    }

    /// <summary>
    /// Recalculates the center point of a group
    /// </summary>
    /// <param name="group">Group to recalculate</param>
    public void RecalculateCenterPointForGroup(KObjectGroup group)
    {
        // Calculate new center point
        Vector2 topLeft = new Vector2 (9999, 9999);
        Vector2 bottomRight = new Vector2 (-9999, -9999);

        foreach (KObject kob in group.groupObjects)
        {
            Vector2 size = KUtils.SizeOfObject(kob, null, true);
            // 300 converts object size from pixels to world units; the same factor is used in
            // SizeOfObjectsInGroup, and the two must agree.
            size /= 300f;
            Vector2 objCenterPoint = kob.transform.position;
            topLeft.x	= Mathf.Min (objCenterPoint.x - size.x/2, topLeft.x);
            topLeft.y	= Mathf.Min (objCenterPoint.y - size.y/2, topLeft.y);
            bottomRight.x	= Mathf.Max (objCenterPoint.x + size.x/2, bottomRight.x);
            bottomRight.y	= Mathf.Max (objCenterPoint.y + size.y/2, bottomRight.y);
        }

        Vector2 groupSize = SizeOfObjectsInGroup(group);
        groupSize /= 300f;
        // The new center is the top-left corner plus half the group size. For example, with
        // top-left (1, 2) and size (4, 6) the center is (3, 5).
        Vector2 newCenterPoint = new Vector2 ( topLeft.x + groupSize.x / 2, topLeft.y +  groupSize.y / 2);
        Vector3 deltaPos = group.parent.transform.position - new Vector3(newCenterPoint.x, newCenterPoint.y, 0 );
        deltaPos.z	= 0;
        // The parent is moved and the children are moved back by the same amount, so their world
        // positions stay put.
        group.parent.transform.position = newCenterPoint;
        foreach (KObject kob in group.groupObjects) {
            kob.transform.position	+= deltaPos;
        }
    }

    /// <summary>
    /// Recreates collider for a whole group.
    /// <param name="group">Group to recreate for</param>
    /// </summary>
    public void RecreateColliderForGroup(KObjectGroup group)
    {
        Collider2D[] colliders = group.parent.GetComponents<Collider2D>();

        foreach ( Collider2D collider in colliders)
        {
            // Old group colliders are removed at once, not at frame end, so they are not merged
            // with the new ones.
            GameObject.DestroyImmediate(collider);
        }

        foreach (KObject kob in group.groupObjects)
        {
            PolygonCollider2D memberPolygon = kob.GetComponent<PolygonCollider2D>();
            if (memberPolygon != null)
            {
                PolygonCollider2D groupPolygon = group.parent.AddComponent<PolygonCollider2D>();
                // Each member gets a new collider on the parent, with a path for each of the
                // member's paths.
                groupPolygon.pathCount = memberPolygon.pathCount;
                for (int i = 0; i < memberPolygon.pathCount; i++)
                {
                    // Points are rotated, then scaled, then shifted by the member's local
                    // position, which puts them in the parent's space.
                    Vector2 scale = new Vector2(kob.gameObject.transform.localScale.x, kob.gameObject.transform.localScale.y);
                    float rotZ = kob.gameObject.transform.localEulerAngles.z;

                    Vector2[] path = memberPolygon.GetPath(i);
                    for (int j = 0; j < path.Length; j++)
                    {
                        // Apply rotation
                        path[j] =
                            (Vector2)( Quaternion.AngleAxis( rotZ, Vector3.forward) *
                            (Vector3)path[j] );

                        // Apply scaling
                        path[j] = new Vector2(path[j].x * scale.x, path[j].y * scale.y);

                        // Apply local position offset
                        path[j] = path[j]  + (Vector2)kob.transform.localPosition;
                    }
                    groupPolygon.SetPath(i, path);

                    // Disable collider
                    memberPolygon.enabled = false;
                }
            }
            else
            {
                Collider2D memberCollider = kob.GetComponent<Collider2D>();
                // A member with neither a polygon nor a Collider2D fails here; other collider
                // types get no group collider but are still disabled.
                if ( memberCollider.GetType() == typeof ( BoxCollider2D ) )
                {
                    BoxCollider2D groupBox = group.parent.AddComponent<BoxCollider2D>();
                    // World-space bounds are used, so a rotated box becomes its axis-aligned
                    // bounding box.
                    groupBox.size = memberCollider.bounds.size;
                    groupBox.offset = kob.transform.localPosition;
                }
                else if ( memberCollider.GetType() == typeof ( CircleCollider2D ) )
                {
                    CircleCollider2D groupCircle = group.parent.AddComponent<CircleCollider2D>();
                    groupCircle.radius = memberCollider.bounds.size.x * 0.5f;
                    groupCircle.offset = kob.transform.localPosition;
                }
                    
                // Disable collider
                memberCollider.enabled = false;
            }
        }
    }

    public void CreateCollidersForAllGroups()
    {
        foreach (KObjectGroup group in groupList)
        {
            RecreateColliderForGroup(group);
        }
    }

    public void DisableCollidersForAllGroups()
    {
        if ( groupList == null )
        {
            return;
        }

        foreach (KObjectGroup group in groupList)
        {
            Collider2D[] colliders = group.parent.GetComponents<Collider2D>();

            foreach (Collider2D collider in colliders)
            {
                // Destroy takes effect at frame end, so the parent has both the old and new
                // colliders until then.
                UnityEngine.Object.Destroy(collider);
            }
            foreach (KObject kob in group.groupObjects)
            {
                kob.GetComponent<Collider2D>().enabled = true;
            }

            // A disabled placeholder box is left on the parent while members use their own
            // colliders.
            BoxCollider2D newBox = group.parent.AddComponent<BoxCollider2D>();
            newBox.enabled = false;
        }
    }

    public void AddToGroupWithGroupID(string groupID, KObject kob)
    {
        if ( groupList == null )
        {
            ClearAllGroups();
        }

        KObjectGroup group = null;
        foreach (KObjectGroup kog in groupList)
        {
            // With duplicate IDs the last match wins, as the loop does not break.
            if (kog.groupID.Equals(groupID))
            {
                group = kog;
            }
        }
        if (group == null)
        {
            group = CreateGroup(groupID);
            groupList.Add(group);
            // CreateGroup stores the given ID on the owner's GroupOwnerID too, so the members'
            // GroupID matches it after a reload.
            group.groupID = groupID;
        }
        AddToGroup(group, kob);
    }

    #endregion

    #region Remove From Group

    /// <summary>
    /// Removes an object from a group.
    /// </summary>
    /// <param name="group">Group to remove from</param>
    /// <param name="kob">Object to remove from group</param>
    public void RemoveFromGroup(KObjectGroup group, KObject kob, bool serialize )
    {
        // Consistency check
        if (group == null || group.parent == null || group.groupObjects == null)
        {
            // Invalid group
            return;
        }
        group.groupObjects.Remove(kob);
        kob.transform.parent = KBaseEnviromentManager.GetInstance().rootObject.transform;
        KGroupBehavior kgb = kob.gameObject.GetComponent<KGroupBehavior>();

        if ( kgb )
        {
            // "FF" serves as the value meaning the object has left its group.
            kgb.SetProperty( "GroupID", "FF" );
        }

        // A group never keeps one member: the last one is released and its group behavior removed.
        if (group.groupObjects.Count == 1)
        {
            // 1 object remaining -> unwrap
            KObject remainingObject = group.groupObjects[0];
            remainingObject.transform.parent = KBaseEnviromentManager.GetInstance().rootObject.transform;
            group.groupObjects.Clear();
            groupList.Remove(group);
            remainingObject.RemoveBehavior("KGroupBehavior");
        }
        // This branch also runs straight after the unwrap above, since the list was just cleared.
        if ( group.groupObjects.Count == 0 )
        {
            // Destroy group
            if (group.parent != null && group.parent.GetComponent<KObject>() != null)
            {
                // The parent object is removed from the scene only when the group becomes empty.
                KBaseEnviromentManager.GetInstance().RemoveObject( group.parent.GetComponent<KObject>(), false );
            }
            groupList.Remove(group);
        }
        else
        {
            // Recalculate center points
            RecalculateCenterPointForGroup(group);
        }

        if (serialize && !KSavedStateManager.GetInstance().IsLoading)
        {
            KSavedStateManager.GetInstance().SaveState();
        }

        DebugListGroups();
    }

    /// <summary>
    /// Removes an object from a group if it's in one.
    /// </summary>
    /// <param name="kob">Object to remove from a group.</param>
    public void RemoveFromAnyGroup(KObject kob, bool serialize)
    {
        KObjectGroup group = GroupForObject(kob);
        if (group != null)
        {
            RemoveFromGroup(group, kob, serialize);
        }
    }

	/// <summary>
	/// Destroy a specified group.
	/// </summary>
	/// <param name="group">Group to destroy.</param>
	public void DestroyGroup(KObjectGroup group, bool serialize = true)
    {
        // Consistency check
        if ( group == null || group.parent == null || group.groupObjects == null )
        {
            // Invalid group
            return;
        }

        KObject[] kobs = group.groupObjects.ToArray();
        // All but the last member are removed one by one; removing the second-to-last unwraps the
        // last and deletes the group.
        for ( int i = 0; i < kobs.Length - 1; i++ )
        {
            KObject kob = kobs[ i ];
            RemoveFromGroup( group, kob, false );
        }
        // Every member, the last included, is then removed from the scene, so destroying a group
        // deletes its objects.
        foreach (KObject kob in kobs)
        {
            KBaseEnviromentManager.GetInstance().RemoveObject(kob,false);
        }
        if (serialize &&
            !KSavedStateManager.GetInstance().IsLoading)
        {
            KSavedStateManager.GetInstance().SaveState();
        }

        DebugListGroups();
    }

    public void UngroupGroupForObject(KObject kob)
    {
        if (kob == null)
        {
            return;
        }

        KObjectGroup group = GroupForObject(kob);
        if (group == null ||
            group.groupObjects == null ||
            group.groupObjects.Count == 0)
        {
            return;
        }
        KObject[] kobs = group.groupObjects.ToArray();

        foreach (KObject member in kobs)
        {
            // Looked up again for each member, because an earlier removal may have unwrapped and
            // dropped the group.
            KObjectGroup kog = GroupForObject(member);
            if (kog != null )
            {
                RemoveFromGroup(kog, member, false);
            }
            else
            {
                member.RemoveBehavior("KGroupBehavior");
            }
        }
        KSavedStateManager.GetInstance().SaveState();

        // The first former member is selected once ungrouping is done.
        KBaseEnviromentManager.GetInstance().SetSelectedObject(kobs[0].GetComponent<KSceneObject>());

        DebugListGroups();
    }
    #endregion

    #region Utility Functions

    /// <summary>
    /// Finds group for a given object.
    /// </summary>
    /// <param name="kob">Kob.</param>
    /// <returns>Group for object</returns>
    public KObjectGroup GroupForObject(KObject kob)
    {
        foreach (KObjectGroup kog in groupList)
        {
            if (kog.groupObjects.Contains(kob))
            {
                return kog;
            }
        }
        return null;
    }

    public bool IsGroupOwner(GameObject go)
    {
        KBaseBehavior bb = go.GetComponent<KBaseBehavior>();
        if (bb == null)
        {
            return false;
        }
        string groupOwnerID = null;
        if ( bb.GetProperty( "GroupOwnerID" ) != null )
        {
            groupOwnerID = (string)bb.GetProperty( "GroupOwnerID" ).value;
        }
        if (groupOwnerID == null )
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Finds group the specified group owner game object is in.
    /// </summary>
    /// <param name="groupOwner">Group owner game object</param>
    /// <returns>null or group owner</returns>
    public KObjectGroup GroupForOwnerGameObject( GameObject groupOwner )
    {
        KBaseBehavior bb = groupOwner.GetComponent<KBaseBehavior>();
        if (bb == null)
        {
            return null;
        }
        string groupOwnerID = null;
        if (bb.GetProperty("GroupOwnerID") != null)
        {
            groupOwnerID = (string)bb.GetProperty("GroupOwnerID").value;
        }
        if (groupOwnerID == null)
        {
            return null;
        }
        
        foreach ( KObjectGroup kog in groupList )
        {
            if (kog.groupID.Equals( groupOwnerID ) )
            {
                return kog;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds group for a given group ID.
    /// </summary>
    /// <param name="groupID">Group ID</param>
    /// <returns>null or group</returns>
    public KObjectGroup GroupForGroupID( string groupID )
    {
        foreach ( KObjectGroup kog in groupList )
        {
            if ( kog.groupID.Equals( groupID ) )
            {
                return kog;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds group for a given game object.
    /// </summary>
    /// <param name="go">Gameobject</param>
    /// <returns>Group containing go or null</returns>
    public KObjectGroup GroupForGameObject(GameObject go)
    {
        KObject kob = go.GetComponent<KObject>();
        foreach (KObjectGroup kog in groupList )
        {
            if ( kog.groupObjects.Contains( kob ) )
            {
                return kog;
            }
        }
        return null;
    }

    /// <summary>
    /// Determines whether an object is in a group.
    /// </summary>
    /// <returns><c>true</c> if this instance is in group the specified group kob; otherwise, <c>false</c>.</returns>
    /// <param name="group">Group.</param>
    /// <param name="kob">Kob.</param>
    public bool IsObjectInGroup(KObjectGroup group, KObject kob)
    {
        if (group == null ||
            group.parent == null ||
            group.groupObjects == null)
        {
            // Invalid group
            return false;
        }
        if (group.groupObjects.Contains(kob))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Determines whether an object is in any group.
    /// </summary>
    /// <returns><c>true</c> if the specified kob is in a group; otherwise, <c>false</c>.</returns>
    /// <param name="kob">Kob.</param>
    public bool IsObjectGrouped(KObject kob )
    {
        if ( groupList == null )
        {                       
            return false;
        }

        foreach ( KObjectGroup kog in groupList )
        {
            if ( kog.groupObjects.Contains( kob ) )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the size of the group.
    /// <param name="camToUse">Camera to use for size calculation.</param>
    /// </summary>
    /// <returns>Group size in pixels.</returns>
    public Vector2 SizeOfObjectsInGroup(KObjectGroup group, Camera camToUse = null)
    {
        // Consistency check
        if (group == null || group.parent == null || group.groupObjects == null)
        {
            // Invalid group
            return new Vector2(0, 0);
        }

        if (camToUse == null)
        {
            camToUse = Camera.main;
        }

        Vector2 topLeft = new Vector2(9999, 9999);
        Vector2 bottomRight = new Vector2(-9999, -9999);

        foreach (KObject kob in group.groupObjects)
        {
            Vector2 size = KUtils.SizeOfObject(kob, camToUse, true);
            size /= 300f;
            Vector2 objCenterPoint = (Vector2)kob.transform.position;
            topLeft.x = Mathf.Min(objCenterPoint.x - size.x / 2, topLeft.x);
            topLeft.y = Mathf.Min(objCenterPoint.y - size.y / 2, topLeft.y);
            bottomRight.x = Mathf.Max(objCenterPoint.x + size.x / 2, bottomRight.x);
            bottomRight.y = Mathf.Max(objCenterPoint.y + size.y / 2, bottomRight.y);
        }
        // Returns the size in pixels again by undoing the /300 scaling; an empty group gives a
        // large size from the ±9999 start values.
        Vector2 newGroupSize = new Vector2(Mathf.Abs(bottomRight.x - topLeft.x) * 300f, Mathf.Abs(bottomRight.y - topLeft.y) * 300f);

        return newGroupSize;
    }

    public void ClearAllGroups()
    {
        if ( groupList == null )
        {
            groupList = new List<KObjectGroup>();
        }
        else
        {
            var groups = groupList.ToArray();

            for ( int i = 0; i < groups.Length; i++ )
            {
                // Saving is suppressed per group; DestroyGroup also removes every member object
                // from the scene.
                DestroyGroup( groups[ i ], false );
            }

            groupList.Clear();
        }
    }
    #endregion
}
