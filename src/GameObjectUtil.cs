/*
 * Finds a scene object by name and then one of its components. It throws through DebugUtil.Assert
 * when either lookup gives null.
 */
using UnityEngine;

public class GameObjectUtil {

	public static Component GetComponentAndAssert(string gameObjectName, string gameComponentName)
	{
		GameObject gameObjectToFind = GameObject.Find(gameObjectName);
		// This check must come before GetComponent, because that call would otherwise run on a
		// null object.
		DebugUtil.Assert(gameObjectToFind != null, gameObjectName + " GameObject not found!");
		Component resultComponent = gameObjectToFind.GetComponent(gameComponentName);
		DebugUtil.Assert(resultComponent != null, gameObjectName + " GameObject component not found!");
		return resultComponent;
	}

	/// <summary>
	/// The object's own name is also used as the component type name, so this only succeeds when
	/// the object and its component share a name.
	/// </summary>
	public static Component GetComponentAndAssert(string gameObjectName)
	{
		GameObject gameObjectToFind = GameObject.Find(gameObjectName);
		DebugUtil.Assert(gameObjectToFind != null, gameObjectName + " GameObject not found!");
		Component resultComponent = gameObjectToFind.GetComponent(gameObjectName);
		DebugUtil.Assert(resultComponent != null, gameObjectName + " GameObject component not found!");
		return resultComponent;
	}

}
