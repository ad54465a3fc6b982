/*
 * Declares option enums for quality presets, a debug view of edges or weights, the edge-detection
 * input, and HDR mode.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace Smaa {
	public enum QualityPreset {
		Low = 0,
		Medium = 1,
		High = 2,
		Ultra = 3,
		Custom = 4,
	}

	public enum DebugPass {
		Off = 0,
		Edges = 1,
		Weights = 2,
	}

	public enum EdgeDetectionMethod {
		Luma = 1,
		Color = 2,
		Depth = 3,
	}

	public enum HDRMode {
		Auto = 0,
		On = 1,
		Off = 2
	}
}
