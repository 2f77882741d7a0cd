/*
 * Declares Sound as a SoundBase subclass that adds nothing of its own.
 */
using UnityEngine;

namespace Competition.Audio{
	public class Sound : SoundBase {
		
	}
}
