/*
 * Sends events by string name to handlers that take one argument of type T. Combined delegates are
 * kept in a static table for each T, so Messenger<int> and Messenger<string> never share
 * listeners, even under the same name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>( T arg1 );
public delegate void Callback<T, U>( T arg1, U arg2 );
public delegate void Callback<T, U, V>( T arg1, U arg2, V arg3 );

public enum MessengerMode {
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
};

static public class Messenger<T> {
	static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	static public void AddListener(string eventType, Callback<T> handler){
		Delegate d;
		eventTable.TryGetValue(eventType, out d);
		// A missing key leaves d null, and null plus the handler gives just the handler. Adding
		// one handler twice makes it run twice.
		eventTable[eventType] = (Callback<T>)d + handler;
	}

	static public void RemoveListener(string eventType, Callback<T> handler){
		Delegate d;
		if(eventTable.TryGetValue(eventType, out d))
			eventTable[eventType] = (Callback<T>)d - handler;
	}

	static public void Broadcast(string eventType, T arg1){
		Delegate d;
		// Removing the last handler stores null under the key instead of deleting it, so null must
		// be checked here.
		if(eventTable.TryGetValue(eventType, out d) && d != null)
			((Callback<T>)d)(arg1);
	}
}
