// Stand-in for the anti-cheat toolkit (CodeStage.AntiCheat): obscured types hold their value as it is,
// with no encryption, and the cheating detector keeps its callback.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	public struct ObscuredFloat {
		float value;

		public static implicit operator float(ObscuredFloat obscured) {
			return obscured.value;
		}

		public static implicit operator ObscuredFloat(float value) {
			return new ObscuredFloat { value = value };
		}
	}

	public struct ObscuredString {
		string value;

		public static implicit operator string(ObscuredString obscured) {
			return obscured.value;
		}

		public static implicit operator ObscuredString(string value) {
			return new ObscuredString { value = value };
		}
	}
}

namespace CodeStage.AntiCheat.Detectors {
	public static class ObscuredCheatingDetector {
		public static Action onDetected;

		public static void StartDetection(Action callback) {
			onDetected = callback;
		}
	}
}
