/*
 * A walker path node that, on its first Update in edit mode or play, drops its path position onto
 * the ground below it. It then links to the nodes under the Nodesys-tagged object that it can see
 * and that lie within m_maxLinkDistance. Each link adds that node's weight to a running total, and
 * the gizmos draw the node's size, weight and links.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class cityWalkerNode : MonoBehaviour {

    public float m_pathWidth = 10f;
    public float m_pathWeight = 1f;
    public float m_maxLinkDistance = 1000f;

    /// <summary>
    /// Cleared in Start, so the next Update rebuilds the position and links once.
    /// </summary>
    private bool m_ready = false;

    private Vector3 m_pathPosition;
    private List<cityWalkerNode> m_links;
    private float m_linkMaxWeight = 0f;

	// Use this for initialization
	void Start () {
        m_ready = false;
        if(m_links == null)
        {
            m_links = new List<cityWalkerNode>();
        }
	}
	
	// Update is called once per frame
	void Update () {
        if(!m_ready)
        {
            m_ready = true;
            m_pathPosition = transform.position;
            RaycastHit hit;
            // If no layer 8 ground lies within 200 units below, the path position stays at the
            // node's own position.
            if (Physics.Raycast(transform.position, Vector3.down, out hit, 200, (1 << 8)))
            {
                m_pathPosition = hit.point;
            }

            //---------------------- POPULATE LINKS ----------------------
            if (m_links == null)
            {
                m_links = new List<cityWalkerNode>();
            }
            m_links.Clear();
            m_linkMaxWeight = 0f;

            GameObject nodegroup = GameObject.FindGameObjectWithTag("Nodesys");
            // Only direct children of the Nodesys object are checked. Each node builds its own
            // list, so with different link distances one node can link to another that does not
            // link back.
            foreach(Transform nodefind in nodegroup.transform)
            {
                cityWalkerNode nodecomponent = nodefind.GetComponent<cityWalkerNode>();
                if(nodecomponent && nodecomponent != this)
                {
                    Vector3 dist = nodefind.position - transform.position;
                    // A layer 8 hit between the two node positions blocks the link. The distance
                    // test is strict, so a node exactly at m_maxLinkDistance is left out.
                    if (Physics.Raycast(transform.position, dist.normalized, out hit, dist.magnitude, (1 << 8)))
                    {
                        continue;
                    }
                    else
                    {
                        if(dist.magnitude < m_maxLinkDistance)
                        {
                            m_links.Add(nodecomponent);
                            m_linkMaxWeight += nodecomponent.GetWeight();
                        }
                    }
                }
            }
        }
	}

    /// <summary>
    /// Returns the node's own list, which is cleared and refilled whenever links are rebuilt.
    /// </summary>
    public List<cityWalkerNode> GetLinks()
    {
        return m_links;
    }

    /// <summary>
    /// With the defaults 10 and 1 this is 10. m_linkMaxWeight sums this value over all linked
    /// nodes; links weighing 10 and 5 give 15.
    /// </summary>
    public float GetWeight()
    {
        return m_pathWeight * m_pathWidth;
    }
    public float GetMaxWeight()
    {
        return m_linkMaxWeight;
    }

    /// <summary>
    /// Weight 0.1 or less draws green, 1 draws yellow and 3 or more draws red, with blends in
    /// between; the square is twice the path width across.
    /// </summary>
    void OnDrawGizmos()
    {
        //DRAW NODE
        Color nodecolor = Color.Lerp(
            new Color(1f, 1f, 0f, 0.5f),
            new Color(1f, 0f, 0f, 0.5f),
            Mathf.Clamp((m_pathWeight - 1f) * 0.5f, 0f, 1f)
            );
        nodecolor = Color.Lerp(
            new Color(0f, 0.8f, 0f, 0.5f),
            nodecolor,
            Mathf.Clamp((m_pathWeight - 0.1f) / 0.9f, 0f, 1f)
            );

        Gizmos.color = nodecolor;
        Gizmos.DrawCube(m_pathPosition + new Vector3(0f, 0.5f, 0f), new Vector3(m_pathWidth * 2, 1f, m_pathWidth * 2));
    }

    void OnDrawGizmosSelected()
    {
        //DRAW NODE
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(m_pathPosition + new Vector3(0f, 0.5f, 0f), new Vector3(m_pathWidth * 2, 1f, m_pathWidth * 2));

        //indicate Max_Link_Distance
        Gizmos.color = Color.gray; 
        Gizmos.DrawWireSphere(m_pathPosition, m_maxLinkDistance);

        //DRAW CONNECTIONS
        Gizmos.color = Color.yellow;
        for (int i = 0; i < m_links.Count; i++)
        {
            // Each link line starts halfway between the raised path position and the node's own
            // position.
            Gizmos.DrawLine((m_pathPosition + new Vector3(0f, 0.5f, 0f) + transform.position) * 0.5f, m_links[i].m_pathPosition + new Vector3(0f, 0.5f, 0f));
        }
        
    }


}
