using UnityEngine;

// On the floor: a left click on it tells where
public class FloorClick : MonoBehaviour {
	void Update(){
		RaycastHit hit;
		if(Input.GetMouseButtonDown(0) && GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)){
			Messenger<Vector3>.Broadcast("Click on floor", hit.point);
		}
	}
}
