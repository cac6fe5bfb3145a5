// Stand-in for the app store's billing (not rebuilt): it connects, then every purchase answers unpaid
// and every restore finds nothing bought. Only a test's own call sets `paid` for a device.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Billing {
	public bool paid;
	List<string> bought = new List<string>();

	public static Billing store {
		get { return World.current.get<Billing>(); }
	}

	public static void connect(Action<bool> done) {
		World.print("store connected");
		World.current.post(() => done(true));
	}

	public static void purchase(string product, Action<bool> done) {
		bool paid = store.paid;
		if (paid)
			store.bought.Add(product);
		World.print("purchase " + product + (paid ? ": paid" : ": unpaid"));
		World.current.post(() => done(paid));
	}

	public static void restore(Action<List<string>> done) {
		List<string> found = new List<string>(store.bought);
		World.print("restore: " + found.Count + " bought");
		World.current.post(() => done(found));
	}
}
