/*
 * Draws the sniper player's HUD. Start records the layout of the HUD's existing children, then
 * creates five indicator sets (two circle indicators and a text mesh each). Every LateUpdate does
 * three things: it repositions those original children for the screen's aspect ratio, it points
 * the indicators at the nearest alien enemies, and it sets the status texts from the stealth and
 * movement components. The player and camera are found through the hierarchy, so this object must
 * sit under the camera, which sits under the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSniper_2D : MonoBehaviour
{
    /// <summary>
    /// One on-screen marker per tracked enemy: top and bot show suspicion as circle fills, cen
    /// shows "?" or "!". time counts down the seconds the marker stays shown after line of sight is
    /// lost.
    /// </summary>
    private struct indicatorTypes_t
    {
        public hudCircleIndicator top;
        public hudCircleIndicator bot;
        public TextMesh cen;

        public float time;
    }

    public GameObject m_hudCircleNotifyPrefab;
    public GameObject m_hudTextNotifyPrefab;

    private Transform m_player;
    private Transform m_camera;

    private PlayerSniper_Movement m_playerInfo;
    private PlayerSniper_Stealth m_stealth;

    private List<indicatorTypes_t> m_indicators;

    /// <summary>
    /// Indexed by child order, matching transform.GetChild(i) at the moment Start ran.
    /// </summary>
    private List<Vector3> m_startPositions;          // camera space
    private List<Vector3> m_startScalings;          // camera space
    /// <summary>
    /// Child count before the indicators were added, so the layout pass touches only the original
    /// HUD children.
    /// </summary>
    private int m_startCount;

    private void Start()
    {
        // store children's positions to layout the HUD properly on the screen
        m_startPositions = new List<Vector3>();
        m_startScalings = new List<Vector3>();
        // This runs before the indicators are instantiated, so their objects never enter these
        // lists or the layout loop.
        for (int i = 0; i < transform.childCount; ++i)
        {
            m_startPositions.Add(transform.GetChild(i).localPosition);
            m_startScalings.Add(transform.GetChild(i).localScale);
        }
        m_startCount = transform.childCount;


        // Assumes the hierarchy player -> camera -> this HUD; both lookups fail if it is placed
        // elsewhere.
        m_player = transform.parent.parent;
        m_camera = transform.parent;

        m_stealth = m_player.GetComponent<PlayerSniper_Stealth>();
        m_playerInfo = m_player.GetComponent<PlayerSniper_Movement>();


        // build indicators
        m_indicators = new List<indicatorTypes_t>();

        // Each indicator slot is filled in UpdateIndicator by the i-th nearest enemy.
        for (int i = 0; i < 5; i++)     // warn around 5 aliens at most at a time
        {
            indicatorTypes_t ind = new indicatorTypes_t();

            ind.top = ((GameObject)Instantiate(m_hudCircleNotifyPrefab, transform.position, transform.rotation)).GetComponent<hudCircleIndicator>();
            ind.top.transform.parent = transform;
            ind.bot = ((GameObject)Instantiate(m_hudCircleNotifyPrefab, transform.position, transform.rotation)).GetComponent<hudCircleIndicator>();
            ind.bot.transform.parent = transform;
            ind.cen = ((GameObject)Instantiate(m_hudTextNotifyPrefab, transform.position, transform.rotation)).GetComponent<TextMesh>();
            ind.cen.transform.parent = transform;

            ind.time = 0f;

            m_indicators.Add(ind);
        }
    }

    private void UpdateIndicator()
    {
        if (AlienEnemy.EnemyList.Count <= 0)
            return;


        // Slot i holds an index into AlienEnemy.EnemyList, or -1 when every enemy is already taken
        // by earlier slots.
        int[] indices = new int[m_indicators.Count];

        // find the closest enemies
        for (int i = 0; i < m_indicators.Count; i++)
        {
            Vector3 ppos = m_camera.position;

            // This starting distance never blocks a pick, because the best == -1 test always
            // accepts the first eligible enemy.
            Ray lookat = AlienEnemy.EnemyList[0].LookAt;
            Vector3 diff = ppos - lookat.origin;
            float dist = diff.sqrMagnitude;
            int best = -1;

            for (int j = 0; j < AlienEnemy.EnemyList.Count; j++)
            {
                bool maybe = false;
                // Skips enemies already chosen by slots 0..i-1. For example, with two enemies,
                // slot 0 gets the nearest, slot 1 the other, and slots 2 to 4 stay -1.
                for (int k = 0; k < i; k++)
                {
                    if (indices[k] == j)
                    {
                        maybe = true;
                        break;
                    }
                }
                if (maybe)
                {
                    continue;
                }
                
                // Squared distances are enough to compare which enemy is closer and avoid a square
                // root.
                float localdist = (m_camera.position - AlienEnemy.EnemyList[j].LookAt.origin).sqrMagnitude;

                if (localdist < dist || best == -1)
                {
                    dist = localdist;
                    best = j;
                }
            }
            
            indices[i] = best;
        }




        for (int i = 0; i < m_indicators.Count; i++)
        {
            // Hidden markers are parked at local z = -1, one unit behind the HUD plane.
            if (indices[i] == -1)
            {
                // no enemy is next to me
                m_indicators[i].top.transform.localPosition = -Vector3.forward;
                m_indicators[i].bot.transform.localPosition = -Vector3.forward;
                m_indicators[i].cen.transform.localPosition = -Vector3.forward;
            }
            else
            {
                AlienEnemy enemy = AlienEnemy.EnemyList[indices[i]];

                Vector3 viewPos = enemy.LookAt.origin;

                Vector3 diffC = viewPos - m_camera.position;

                indicatorTypes_t data = m_indicators[i];

                // No hit means a clear line to the enemy, so the three-second linger timer
                // restarts. While the line is blocked, the timer drains each frame.
                if (!Physics.Raycast(m_camera.position, diffC.normalized, diffC.magnitude, 256 /* normal objects */))
                {
                    data.time = 3f;
                }
                else
                {
                    data.time = data.time - Time.deltaTime;
                }

                // indicatorTypes_t is a struct and the list indexer returns a copy, so the updated
                // time must be written back or it is lost.
                m_indicators[i] = data;

                if (data.time <= 0f)
                {
                    // nowhere to be seen
                    m_indicators[i].top.transform.localPosition = -Vector3.forward;
                    m_indicators[i].bot.transform.localPosition = -Vector3.forward;
                    m_indicators[i].cen.transform.localPosition = -Vector3.forward;
                    continue;
                }

                // camera space position
                Vector3 rel = Quaternion.Inverse(m_camera.rotation) * diffC;

                // { x / y }
                rel.x = rel.x / rel.z;
                // Perspective divide. For example, rel (1, 0.5, 2) becomes (0.5, 0.25), whose
                // length of about 0.56 lies inside the 0.6 radius and stays unchanged.
                rel.y = rel.y / rel.z;

                Vector3 pos = rel;
                pos.z = 0f;

                // Enemies in front are clamped to a 0.6 circle so the marker sits at the screen
                // edge in their direction.
                if (rel.z > 0f)
                {
                    if (pos.magnitude > 0.6f)
                    {
                        pos = 0.6f * pos.normalized;
                    }
                }
                else
                {
                    // Behind the camera, the divide by a negative z flips the signs, so negating
                    // restores the side. For example, (1, 0, -2) gives x = -0.5, and -pos
                    // normalized times 0.6 gives (0.6, 0, 0) on the right. Such markers are always
                    // pinned to the circle's rim.
                    pos = 0.6f * (-pos).normalized;
                }


                rel = pos;
                rel.z = 0f;

                m_indicators[i].top.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                m_indicators[i].top.transform.localPosition = rel;

                m_indicators[i].bot.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                m_indicators[i].bot.transform.localPosition = rel;
                m_indicators[i].cen.transform.localPosition = rel;

                m_indicators[i].bot.GetComponent<LineRenderer>().SetColors(Color.red, Color.red);


                // suspicion calculations
                m_indicators[i].top.m_fillPercentage = Mathf.Clamp(enemy.ThinkSuspicion, 0f, 1f) * 0.5f;
                m_indicators[i].top.m_startOffset = -0.25f;

                m_indicators[i].bot.m_fillPercentage = Mathf.Clamp(enemy.ThinkSuspicion - 1f, 0f, 1f) * 0.5f;
                m_indicators[i].bot.m_startOffset = 0.25f;


                if (enemy.ThinkSuspicion < 1f)
                {
                    m_indicators[i].cen.text = "?";
                }
                else
                {
                    m_indicators[i].cen.text = "!";
                }
            }
        }
    }

    private void LateUpdate()
    {
        // The layout runs before the indicators are positioned. It only rewrites the original
        // children, so the two steps never touch the same transforms.
        UpdateUI_Layout();

        UpdateIndicator();


        // light weight
        TextMesh txtm = transform.Find("textShadow").GetComponent<TextMesh>();

        if (m_stealth.LightWeight > 0.75f)
        {
            txtm.text = "IN LIGHT";
        }
        else if (m_stealth.LightWeight > 0.25f)
        {
            txtm.text = "PARTIAL LIGHT";
        }
        else if (m_stealth.LightWeight > -0.25f)
        {
            txtm.text = "PARTIAL SHADOW";
        }
        else
        {
            txtm.text = "IN SHADOW";
        }


        //crowd weight
        txtm = transform.Find("textCrowd").GetComponent<TextMesh>();

        if (m_stealth.CrowdWeight > 0.45f)
        {
            txtm.text = "ALONE";
        }
        else if (m_stealth.CrowdWeight > -0.3f)
        {
            txtm.text = "NOT-SO-ALONE";
        }
        else if (m_stealth.CrowdWeight > -0.75f)
        {
            txtm.text = "ORDINARY";
        }
        else
        {
            txtm.text = "SHEEPLE";
        }


        // notice weight
        txtm = transform.Find("textNotice").GetComponent<TextMesh>();

        if (m_stealth.NoticeValue > 0.5f)
        {
            txtm.text = "PRACTICALLY NAKED";
        }
        else if (m_stealth.NoticeValue > 0.0f)
        {
            txtm.text = "NOTICABLE";
        }
        else if (m_stealth.NoticeValue > -0.5f)
        {
            txtm.text = "INCOGNITO";
        }
        else
        {
            txtm.text = "INVISIBLE";
        }

        // health stuff
        Renderer rend    = transform.Find("deadColorEffect").renderer;
        Color    newColor = rend.material.color;
        // Full health (100) gives a transparent overlay, and 25 gives alpha 0.75.
        newColor.a  = 1f - m_playerInfo.Health / 100f;
        rend.material.color = newColor;

        
        txtm = transform.Find("textDead").GetComponent<TextMesh>();

        if (!m_playerInfo.isDead)
        {
            if (m_playerInfo.Health < 50f)
            {
                txtm.text = "ALSO HURT";
            }
            else
            {
                txtm.text = string.Empty;
            }
        }
        else
        {
            // Health keeps falling below zero after death, and these thresholds grade how far
            // below it is.
            if (m_playerInfo.Health > -40f)
            {
                txtm.text = "ALSO DEAD";
            }
            else if (m_playerInfo.Health > -70f)
            {
                txtm.text = "DEFINITELY DEAD";
            }
            else
            {
                txtm.text = "REALLY QUITE LITERALLY DEAD";
            }
        }
    }

    private void UpdateUI_Layout()
    {
        bool stretch = false;

        float sx = Screen.width / 1280f;
        float sy = Screen.height / 720f;

        float supersamplingScale = Mathf.Min(sx, sy);
        
        // Ratio of the screen's aspect to 16:9. At 4:3 it is 0.75, so x positions shrink. At a
        // wider screen such as 2.33:1 it is about 1.31, so y positions are divided instead.
        float aspectScale = (float)Screen.width / (float)Screen.height / (16f / 9f);
        
        
        for (int i = 0; i < m_startCount; i++)
        {
            Vector3 newPos = m_startPositions[i];
            
            if (aspectScale < 1f)
            {
                newPos.x = newPos.x * aspectScale;
            }
            else
            {
                newPos.y = newPos.y / aspectScale;
            }
            
            transform.GetChild(i).localPosition = newPos;
            
            if (stretch)
            {
                Vector3 newScal = m_startScalings[i];
                newScal /= supersamplingScale;
                transform.GetChild(i).localScale = newScal;
            }
        }
    }
}
