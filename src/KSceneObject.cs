/*
 * Wraps a scene object whose settings live as named properties on a KBaseBehavior and whose motion
 * goes through a kinematic 2D rigidbody. Awake finds or adds the base behavior, adds a box
 * collider and rigidbody, then configures the rigidbody. The flag and Class properties read and
 * write base-behavior properties, and the motion helpers scale values by worldScale.
 */
using UnityEngine;
using WyrmTale;

/// An object that can live in the main scene world
/// <remarks>
/// Note: Currently you can get a list of KSceneObject by using GetObjClass with an empty string.
/// However, this is conceptually separate and #shouldntbelike this. We should reconsider the decision.
/// </remarks>
public class KSceneObject : KObject 
{
	public KBaseBehavior baseBehavior;
    private Rigidbody2D objRigidbody2D;
    /// <summary>
    /// Converts caller units to rigidbody units: setting Velocity to (1, 2) stores (10, 20), and
    /// reading divides back to (1, 2).
    /// </summary>
    private const float worldScale = 10;

    private void Awake()
    {
        // Reuses an existing base behavior so none is duplicated; Name, Class and the flag
        // properties all rely on it.
        baseBehavior = gameObject.GetComponent<KBaseBehavior>();

        if (baseBehavior == null)
        {
            baseBehavior = gameObject.AddComponent<KBaseBehavior>();
        }

        gameObject.AddComponent<BoxCollider2D>();
        objRigidbody2D = gameObject.AddComponent<Rigidbody2D>();
        ConfigureRigidbody();

    }

    public void ConfigureRigidbody()
    {
        // Runs from Awake and on every runtime switch, so the body is reset to rest with no
        // gravity and any earlier velocity is cleared.
        objRigidbody2D.isKinematic = true;
        objRigidbody2D.velocity = Vector2.zero;
        objRigidbody2D.angularVelocity = 0.0f;
        objRigidbody2D.gravityScale = 0;
        objRigidbody2D.freezeRotation = false;
    }

	/// Do any special handling here for our runtime state
	protected override void SetRuntimeDerivied(bool isRunning)
	{
		ConfigureRigidbody();
	}

    public override string Name
    {
        get
        {
            // Falls back to the game object name when no base behavior is assigned; the setter has
            // no such fallback.
            return baseBehavior != null ? baseBehavior.Name() : gameObject.name;
        }
        set
        {
            baseBehavior.SetProperty("Name", value);
        }
    }

    public bool ShowInInspector
    {

        get
        {
            return (bool)baseBehavior.GetProperty("ShowInInspector").value;
        }
        set
        {
            baseBehavior.SetProperty("ShowInInspector", value);
        }
    }

    public bool AllowNewBehaviors
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowNewBehaviors").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowNewBehaviors", value);
        }
    }

    public bool AllowNewEvents
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowNewEvents").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowNewEvents", value);
        }
    }

    public bool AllowNewDuplication
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowNewDuplication").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowNewDuplication", value);
        }
    }

    public bool AllowRemoval
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowRemoval").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowRemoval", value);
        }
    }

    public string Class
    {
        get
        {
            // Class is stored under the Group property, which KObject reads to find group members.
            return (string)baseBehavior.GetProperty("Group").value;
        }
        set
        {
            baseBehavior.SetProperty("Group", value);
        }
    }

    public Vector2 Velocity
    {
        get => this.objRigidbody2D.velocity / worldScale;
        set => this.objRigidbody2D.velocity = value * worldScale;
    }

    public void AddForce(Vector2 force) => objRigidbody2D.AddForce(force * worldScale);
    
    public void AddRelativeForce(Vector2 force) => objRigidbody2D.AddRelativeForce(force * worldScale);

    public void AddTorque(float force) => objRigidbody2D.AddTorque(force * worldScale);

    /// <summary>
    /// The target position is multiplied by worldScale too, so callers give it in the same units as
    /// Velocity.
    /// </summary>
    public void MovePosition(Vector2 newPos) => objRigidbody2D.MovePosition(newPos * worldScale);
}
