using UnityEngine;

namespace Competition.Audio{
	/// <summary>
	/// Base class of the sound components (see Sound). Nothing in the app reads a member of it.
	/// </summary>
	public class SoundBase : MonoBehaviour {

	}
}
