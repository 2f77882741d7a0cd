using UnityEngine;

public class KSprite : MonoBehaviour {

    /// <summary>
    /// Stays false until the first OnBecameVisible.
    /// </summary>
    private bool inCameraView;

    /// <summary>
    /// Plain assignment replaces whatever the delegate held before, rather than adding to it.
    /// </summary>
    public void SetCallback(ref KBaseBehavior.CameraViewDelegate cameraViewDelegate)
    {
        //subscribe to the delegate in this object
        cameraViewDelegate = InCameraViewChanged;
    }

    //This method is attached to a delegate,
    private bool InCameraViewChanged()
    {
        return this.inCameraView;
    }

    /// Responsible for setting if an object is in camera view. This function is run only when
    /// the camera can see a mesh renderer
    private void OnBecameVisible()
    {
        this.inCameraView = true;
    }

    /// Responsible for setting if an object is in camera view. This function is run only when
    /// a camera stops seeing a mesh renderer
    private void OnBecameInvisible()
    {
        this.inCameraView = false;
    }

}
