using UnityEngine;

public partial class PlayerSniper_Movement : MonoBehaviour
{
	/// <summary>
	/// Looks just in front of the body for the top of layer-8 geometry lying between the head plus
	/// n_heightMin and the head plus n_heightMax. The position is on the front edge of that top and
	/// the normal is the wall face's, pointing back at the player.
	/// </summary>
	private bool FindLedge(out Vector3 o_ledgePosition, out Vector3 o_ledgeNormal, out bool o_climbable, float n_heightMax, float n_heightMin)
	{
		o_ledgePosition = Vector3.zero;
		o_ledgeNormal = Vector3.zero;
		o_climbable = false;
		
		Vector3 forward = transform.rotation*Vector3.forward;
		float headHeight = transform.position.y + m_currentHeight;
		
		RaycastHit hitInfo;
		// Rays cast down from the top of the band, nearest to the body first, up to 2 units ahead.
		for (float reach = 0.4f; reach <= 2.01f; reach += 0.4f)
		{
			Vector3 ray_from = transform.position + forward*reach;
			ray_from.y = headHeight + n_heightMax;
			if (Physics.Raycast(ray_from, Vector3.down, out hitInfo, n_heightMax - n_heightMin, 1 << 8))
			{
				// Where no wall face is hit below the top (as on a ladder), the normal is the
				// reverse of the facing.
				o_ledgePosition = hitInfo.point;
				o_ledgeNormal = -forward;
				Vector3 face_from = transform.position;
				face_from.y = hitInfo.point.y - 0.1f;
				if (Physics.Raycast(face_from, forward, out hitInfo, reach + 0.1f, 1 << 8))
				{
					o_ledgeNormal = new Vector3(hitInfo.normal.x, 0.0f, hitInfo.normal.z).normalized;
					o_ledgePosition = new Vector3(hitInfo.point.x, o_ledgePosition.y, hitInfo.point.z);
				}
				// Climbable when nothing stands above the top within the standing height.
				Vector3 room_from = o_ledgePosition - o_ledgeNormal*0.5f + new Vector3(0.0f, 0.05f, 0.0f);
				o_climbable = !Physics.Raycast(room_from, Vector3.up, 4.4f, 1 << 8);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The same search as FindLedge, called with a lower band: a step the player climbs straight
	/// onto.
	/// </summary>
	private bool FindStep(out Vector3 o_ledgePosition, out Vector3 o_ledgeNormal, out bool o_climbable, float n_heightMax, float n_heightMin)
	{
		return FindLedge(out o_ledgePosition, out o_ledgeNormal, out o_climbable, n_heightMax, n_heightMin);
	}
	
	/// <summary>
	/// True while the player acts like a pedestrian: alive, on the ground, not sprinting, crouching
	/// or leaning, and not on a ladder or ledge (the body is only kinematic there).
	/// </summary>
	public bool GetBeingNormal()
	{
		return !m_plDead && m_grounded && !m_plSprinting && !m_plCrouching &&
			Mathf.Abs(m_plLeaning) <= 0.5f && !rigidbody.isKinematic;
	}
}
