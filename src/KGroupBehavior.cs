/*
 * Records an object's group membership in a hidden GroupID property, where FF means no group, and
 * keeps the root collider off while the behaviour runs and on while it is stopped.
 */
using UnityEngine;

public class KGroupBehavior : KBehavior {
	protected Collider2D groupCollider;
	public string debugGroupID = "FF";
    public KGroupBehavior() { }

    protected override void BehaviorSetup() {
        attributeMask = BehaviorAttribute.ObjectMobile |
                        BehaviorAttribute.ObjectStationary |
                        BehaviorAttribute.ObjectFixed;
		behaviorName = "KGroupBehavior";
		behaviorClassName = "KGroupBehavior";
        version = new int[] { 2, 0, 0 };
        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");
        KProperty group = new KProperty(KProperty.KPropertyGUI.Text, "Group", "FF");
        group.showInInspector = false;
        AddProperty("GroupID", group);
		// May be null at setup; Update fetches it again.
		groupCollider = GetComponent<Collider2D>();
    }

    public void GroupedTo(KObjectGroup group) {
        SetProperty("GroupID", group.groupID);
		debugGroupID = group.groupID;
    }

    public void Ungroup() {
        SetProperty("GroupID", "FF");
        KBaseEnviromentManager.GetInstance().groupManager.RemoveFromAnyGroup(gameObject.GetComponent<KObject>(), true);
    }

	/// <summary>
	/// Each frame, fetches the collider if none is held, then disables it while running and enables
	/// it while stopped.
	/// </summary>
	private void Update()
	{
		if (groupCollider == null)
		{
			groupCollider = GetComponent<Collider2D>();
		}
		if (behaviorRunning)
		{
			groupCollider.enabled = false;
		}
		else
		{
			groupCollider.enabled = true;
		}
	}
	
}
