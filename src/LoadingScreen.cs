using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    void OnEnable()
    {
        GlobalSingletonBehaviour<AudioWrapper>.I.PlaySfx("load");
    }
}
