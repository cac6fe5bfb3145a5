// Stand-in for the Everyplay video recording and sharing SDK (a device service): it prints what it
// does, reports itself ready to each ReadyForRecording subscriber and keeps one recording a device.
using System;
using UnityEngine;

public class Everyplay {
	Action<bool> ready;
	Action<int> uploadStarted, uploadCompleted;
	Action<int, float> uploadProgress;
	Action stopped;
	bool recording;

	static Everyplay device {
		get { return World.current.get<Everyplay>(); }
	}

	public static event Action<bool> ReadyForRecording {
		add {
			device.ready += value;
			World.current.post(() => value(true));
		}
		remove { device.ready -= value; }
	}

	public static event Action<int> UploadDidStart {
		add { device.uploadStarted += value; }
		remove { device.uploadStarted -= value; }
	}

	public static event Action<int, float> UploadDidProgress {
		add { device.uploadProgress += value; }
		remove { device.uploadProgress -= value; }
	}

	public static event Action RecordingStopped {
		add { device.stopped += value; }
		remove { device.stopped -= value; }
	}

	public static event Action<int> UploadDidComplete {
		add { device.uploadCompleted += value; }
		remove { device.uploadCompleted -= value; }
	}

	public static bool IsRecordingSupported() {
		return true;
	}

	public static bool IsRecording() {
		return device.recording;
	}

	public static void StartRecording() {
		device.recording = true;
		World.print("recording started");
	}

	public static void StopRecording() {
		device.recording = false;
		World.print("recording stopped");
		if (device.stopped != null)
			device.stopped();
	}

	public static void SetMetadata(string key, object value) {
		World.print("recording " + key + ": " + value);
	}

	public static void ShowSharingModal() {
		World.print("recording sharing screen shown");
	}

	public static void Show() {
		World.print("recording community shown");
	}
}

public class EveryplayAnimatedThumbnail : Behaviour {
}

public class EveryplayThumbnailPool : MonoBehaviour {
}
