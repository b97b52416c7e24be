/*
 * Contract for objects that get touch events for each finger by id, in local coordinates, with
 * priority and enabled flags.
 */
using UnityEngine;

public interface IInputHandler
{
	bool acceptFingerDown(int id, Vector3 localPos);
	bool acceptFingerEntered(int id, Vector3 localPos);
	void fingerStayed(int id, Vector3 localPos);
	bool releaseFingerLeft(int id);
	void fingerUp(int id, bool wasCancel);
	void fingerStolen(int id);
	GameObject getGameObject();
	int getPriority();
	bool getEnabled();
}
