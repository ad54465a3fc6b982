/*
 * Declares option enums for quality level, preset strength with spaced numeric values, and Linear
 * or ACES tone curve.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace BeautifyEffect {
	public enum BEAUTIFY_QUALITY {
		BestQuality,
		BestPerformance,
		Basic
	}

	public enum BEAUTIFY_PRESET {
		Soft = 10,
		Medium = 20,
		Strong = 30,
		Exaggerated = 40,
		Custom = 999
	}

	public enum BEAUTIFY_TMO {
		Linear,
		ACES = 10
	}

}
