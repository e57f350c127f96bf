/*
 * Each frame rates how noticeable the player is, using the sibling PlayerSniper_Movement, the
 * child Rifle's hold state, the sun light on the Lightsys-tagged object and the walker manager on
 * the Citysys-tagged object. Activity adds penalties for unusual movement, height and rifle use.
 * LightWeight comes from shadow rays and CrowdWeight from the count of nearby walkers, and
 * NoticeValue averages the two. Death zeroes activity and sets notice to -1.
 */
using UnityEngine;

public class PlayerSniper_Stealth : MonoBehaviour {

    private float m_lightWeight;
    private float m_crowdWeight;
    private float m_noticeValue;
    private float m_activityValue;

    public float LightWeight
    {
        get
        {
            return m_lightWeight;
        }
    }
    public float CrowdWeight
    {
        get
        {
            return m_crowdWeight;
        }
    }
    public float NoticeValue
    {
        get
        {
            return m_noticeValue;
        }
    }
    public float ActivityValue
    {
        get
        {
            return m_activityValue;
        }
    }

    PlayerSniper_Movement m_movement;
    PlayerSniper_Rifle m_rifle;
    worldEnvironmentUpdater Environment;
    walkerActors WalkerManager;

    /// <summary>
    /// Falls back to the object's own position and forward when no PlayerSniper_Movement was found.
    /// </summary>
    public Ray GetLookRay()
    {
        Ray ret = new Ray();
        if (m_movement)
        {
            ret = m_movement.EyeRay;
        }
        else
        {
            ret.origin = transform.position;
            ret.direction = transform.forward;
        }
        return ret;
    }

	// Use this for initialization
	void Start () {
        m_movement = transform.GetComponent<PlayerSniper_Movement>();
        m_rifle = transform.Find("Rifle").GetComponent<PlayerSniper_Rifle>();
        Environment = GameObject.FindGameObjectWithTag("Lightsys").GetComponent<worldEnvironmentUpdater>();
        WalkerManager = GameObject.FindGameObjectWithTag("Citysys").GetComponent<walkerActors>();
	}
	
	// Update is called once per frame
	void Update () {
        // Penalties add up: not moving normally 1, above height 20 another 2, SCOPE 5 and FIRE 10.
        // A scoped player up high who is not moving normally scores 8.
        m_activityValue = 0f;
        if (!m_movement.GetBeingNormal())
        {
            m_activityValue += 1f;
        }
        if (m_movement.transform.position.y > 20)
        {
            m_activityValue += 2f;
        }
        if (m_rifle.GetHoldState() == PlayerSniper_Rifle.HoldState.SCOPE)
        {
            m_activityValue += 5f;
        }
        if (m_rifle.GetHoldState() == PlayerSniper_Rifle.HoldState.FIRE)
        {
            m_activityValue += 10f;
        }
        if (m_movement.isDead)
        {
            m_activityValue = 0f;
        }

        float height = m_movement.GetPlayerHeight();
        Vector3 lightdir = -Environment.m_lightSun.transform.forward;
        int hitcount = 0;

        //light and crowd check (random raycasting)
        //---------------------- light cast ----------------------
        for (int i = 0; i < 4; i++)
        {
            // Ray origins run from 0.1 up to the player height in equal steps: for height 1.9 they
            // are 0.1, 0.7, 1.3 and 1.9. Each ray is cast toward the sun for 1000 units against
            // layer 8.
            Vector3 pos = m_movement.transform.position + new Vector3(0f, 0.1f + (height - 0.1f) * (i / 3f), 0f);
            RaycastHit hit;
            if (Physics.Raycast(pos, lightdir, out hit, 1000f, (1 << 8)))
            {
                hitcount++;
            }
        }

        // More blocked rays mean a lower weight: 0 or 1 blocked gives 1, and all 4 blocked gives
        // -0.5.
        if (hitcount == 0 || hitcount == 1)
        {
            m_lightWeight = 1f;
        }
        else if (hitcount == 2)
        {
            m_lightWeight = 0.5f;
        }
        else if (hitcount == 3)
        {
            m_lightWeight = 0f;
        }
        else if (hitcount == 4)
        {
            m_lightWeight = -0.5f;
        }

        //---------------------- counting walkers around player ----------------------
        int walkerfoundcount = WalkerManager.GetWalkerCountNearCamera(9f);
        // Walkers within 9 units lower the weight in bands: none gives 1, 1 to 3 gives -0.1, 4 to
        // 6 gives -0.5, and 7 or more gives -1.
        if(walkerfoundcount <= 0)
        {
            m_crowdWeight = 1f;
        }
        else if(walkerfoundcount <= 3)
        {
            m_crowdWeight = -0.1f;
        }
        else if (walkerfoundcount <= 6)
        {
            m_crowdWeight = -0.5f;
        }
        else
        {
            m_crowdWeight = -1f;
        }

        // Ranges from -0.75 to 1; for example, two blocked rays and five walkers give (0.5 - 0.5)
        // * 0.5 = 0. The dead value of -1 lies below every live result.
        m_noticeValue = (m_lightWeight + m_crowdWeight) * 0.5f;

        if(m_movement.isDead)
        {
            m_noticeValue = -1f;
        }
	}
}
