using UnityEngine;

public class ParticleSpin : MonoBehaviour
{
    [SerializeField] private float degreesX;
    [SerializeField] private float degreesY;
    [SerializeField] private float degreesZ;
    // Start is called before the first frame update
    void Start()
    {
        // Reset on start so the spin always begins from identity, whatever rotation the object was
        // placed with.
        transform.localRotation = Quaternion.identity;
    }

    // Update is called once per frame
    void Update()
    {
        // Rates are degrees per second; scaling by frame time keeps spin speed independent of
        // frame rate.
        transform.Rotate(degreesX * Time.deltaTime, degreesY * Time.deltaTime, degreesZ * Time.deltaTime);
    }
}
