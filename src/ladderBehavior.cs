/*
 * Holds a ladder's start point, end point and wall normal as offsets from the object's position,
 * neither rotated nor scaled, and draws them as editor gizmos.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ladderBehavior : MonoBehaviour {

    public Vector3 m_ladderStart = new Vector3(0f, 0f, 0f);
    public Vector3 m_ladderEnd = new Vector3(0f, 10f, 0f);
    public Vector3 m_wallNormal = new Vector3(1f, 0f, 0f);


    // Update is called once per frame
    void Update() {
	
	}

    /// <summary>
    /// Draws 2 by 6 by 2 blocks, the first resting on the start and the second with its top at the
    /// end, joined by four lines one unit out in x and z.
    /// </summary>
    void OnDrawGizmos() {

        Vector3 box = new Vector3(1f, 3f, 1f);

        Vector3 offheight = new Vector3(0f, box.y, 0f);

        Vector3[] corners = {
            new Vector3(1f, 0f, 1f),
            new Vector3(-1f, 0f, 1f),
            new Vector3(-1f, 0f, -1f),
            new Vector3(1f, 0f, -1f)
        };

        //draw begin end cupolas
        Gizmos.color = new Color(1f, 1f, 1f, 0.8f);
        Gizmos.DrawCube(m_ladderStart + offheight + transform.position, box * 2f);
        Gizmos.DrawCube(m_ladderEnd + offheight + transform.position - offheight * 2f, box * 2f);


        //draw vertical pillars
        Gizmos.color = Color.white;
        for(int i = 0; i < 4; i++)
        {
            Gizmos.DrawLine(m_ladderStart + corners[i] + transform.position, m_ladderEnd + corners[i] + transform.position);
        }

    }


    void OnDrawGizmosSelected()
    {
        Vector3 box = new Vector3(1f, 3f, 1f);

        Vector3 offheight = new Vector3(0f, box.y, 0f);

        Vector3[] corners = {
            new Vector3(1f, 0f, -1f),
            new Vector3(-1f, 0f, -1f)
        };

        //draw wall normal
        Gizmos.color = Color.yellow;
        // The normal lines start 3 above the start and 3 below the end, and each is three times
        // the normal's length.
        Gizmos.DrawLine(m_ladderStart + offheight + transform.position, m_ladderStart + offheight + m_wallNormal * 3f + transform.position);
        Gizmos.DrawLine(m_ladderEnd - offheight + transform.position, m_ladderEnd - offheight + m_wallNormal * 3f + transform.position);

        //draw uphill orientation
        Gizmos.color = Color.yellow;
        // Rotating forward onto the wall normal puts the z = -1 corners on the side opposite the
        // normal. The two rails and their crossbars are therefore drawn on that side, 1.1 units
        // out.
        Quaternion rot = Quaternion.FromToRotation(Vector3.forward, m_wallNormal);
        for(int i = 0; i < 2; i++)
        {
            Gizmos.DrawLine(m_ladderStart + transform.position + rot * corners[i] * 1.1f, m_ladderEnd + transform.position + rot * corners[i] * 1.1f);
        }
        Gizmos.DrawLine(m_ladderStart + transform.position + rot * corners[0] * 1.1f, m_ladderStart + transform.position + rot * corners[1] * 1.1f);
        Gizmos.DrawLine(m_ladderEnd + transform.position + rot * corners[0] * 1.1f, m_ladderEnd + transform.position + rot * corners[1] * 1.1f);

    }

}
