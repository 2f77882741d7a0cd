using UnityEngine;
using UnityEngine.UI;

public class ForceUpdatePanel : MonoBehaviour
{
    public void OnForceUpdate()
    {
    }
}
