/*
 * Drives a first-person bolt-action rifle held by its parent player. Update runs a two-level state
 * machine: UseState chooses between normal handling (aiming, scoping, firing) and working the bolt
 * with mouse or stick input, and HoldState names the pose the rifle moves toward. LateUpdate
 * blends the rifle from the pose it held when HoldState last changed toward the new state's pose.
 * Update also reads that blend progress, m_offset_lerp, as a readiness gate for scoping, firing
 * and ending recoil. A shot plays a parented sound, casts a hit ray, kicks the view through
 * PlayerSniper_Movement and hands over to the bolt cycle, which ejects a spinning bullet and
 * returns to aiming.
 */
using UnityEngine;

public class PlayerSniper_Rifle : MonoBehaviour {

    /// <summary>
    /// Each value picks one target pose in LateUpdate; Update moves between them from input, timers
    /// and the blocking ray.
    /// </summary>
    public enum HoldState { AIM, RELAX, BUSY, SCOPE, SCOPE_FIRE, FIRE, BOLT }
    public enum UseState { NORMAL, BOLT, BOLT_CLOSE, RELOAD }

    private Transform m_player;
    private Transform m_camera;
    private Transform m_bolt;
    private Transform m_bullet;
    /// <summary>
    /// Parent the bullet goes back to after its ejection spin; Start sets it to the model, which is
    /// the bullet's own parent, and stores the bullet's resting local pose beside it.
    /// </summary>
    private Transform m_bulletRef;
    private Vector3 m_bulletRefPosition;
    private Quaternion m_bulletRefRotation;
    private Transform m_scope;
    private Transform m_model;

    private HoldState m_holdstate;
    /// <summary>
    /// LateUpdate compares this with m_holdstate to detect a change; on a change the current
    /// blended pose is copied into the hold fields and the blend restarts from zero.
    /// </summary>
    private HoldState m_holdstate_previous;
    private UseState m_usestate;

    private Quaternion m_offset_rotation;
    private Vector3 m_offset_position;
    private Quaternion m_offset_rotation_hold;
    private Vector3 m_offset_position_hold;
    /// <summary>
    /// Blend progress from 0 to 1, raised by 2 per second in LateUpdate, so a full pose change
    /// takes 0.5 s. For example, AIM must pass 0.5, about 0.25 s, before scoping or firing.
    /// </summary>
    private float m_offset_lerp;

    /// <summary>
    /// Changed only through SetHoldState; while true the idle timers stop and the bolt branch keeps
    /// the rifle in BUSY.
    /// </summary>
    private bool m_busy;
    private float m_busyTimer;
    /// <summary>
    /// Recomputed every frame from a 1.5-unit ray along the camera forward against layer 8; while
    /// set, aiming poses fall back to RELAX and bolt work pauses in BUSY.
    /// </summary>
    private bool m_blocked;

    private bool m_spinBullet;
    private float m_spinBulletTime;
    /// <summary>
    /// Degrees per second the ejected bullet turns about its local x axis. A new value in [-180,
    /// 180] is picked every frame while the bullet rests, so each ejection spins differently.
    /// </summary>
    private float m_spinBulletAmount;

    public AudioClip m_sndGunFire;
    public AudioClip m_sndBoltOpen;
    public AudioClip m_sndBoltClose;

    private lineRendererSmoke m_barrelSmokeEffect;
    public GameObject m_fxBloodEffect;

    /// <summary>
    /// Only BUSY changes the pose directly; RELAX just clears the busy flag and leaves the pose to
    /// the idle timer, which moves BUSY to RELAX once it passes 1.75. Other values are ignored.
    /// </summary>
    public void SetHoldState(HoldState n_holdType)
    {
        if (n_holdType == HoldState.BUSY)
        {
            m_holdstate = n_holdType;
            m_busy = true;
            m_busyTimer = 0f;
        }
        else if (n_holdType == HoldState.RELAX)
        {
            m_busy = false;
        }
    }

    public HoldState GetHoldState()
    {
        return m_holdstate;
    }

    // Use this for initialization
    void Start()
    {
        // Expects a player parent with a child named Camera, and rifle children model (holding
        // bolt and bullet), scope and particleSmoke.
        m_player = transform.parent;
        m_camera = m_player.Find("Camera");
        m_bolt = transform.Find("model").Find("bolt");
        m_bullet = transform.Find("model").Find("bullet");
        m_bulletRef = transform.Find("model");
        m_bulletRefPosition = m_bullet.localPosition;
        m_bulletRefRotation = m_bullet.localRotation;
        m_scope = transform.Find("scope");
        m_scope.gameObject.SetActive(false);
        m_model = transform.Find("model");


        m_holdstate = HoldState.RELAX;
        m_holdstate_previous = HoldState.RELAX;
        m_busy = false;

        m_usestate = UseState.NORMAL;

        m_spinBullet = false;

        m_barrelSmokeEffect = transform.Find("particleSmoke").GetComponent<lineRendererSmoke>();
        m_barrelSmokeEffect.m_burn = false;
    }

    // Update is called once per frame
    void Update() {


        m_blocked = false;

        RaycastHit hit;
        if (Physics.Raycast(m_camera.position, m_camera.forward, out hit, 1.5f, (1 << 8))) {
            m_blocked = true;
        }

        //---------------------- ZOOMING ----------------------
        if ((m_holdstate == HoldState.SCOPE || m_holdstate == HoldState.SCOPE_FIRE) && m_offset_lerp > 0.99f) {
            // The scope view switches on only once the blend toward a scope pose is nearly done.
            // These calls run every frame, so the turn speed set here is a default that later
            // steps can override in the same frame.
            m_player.GetComponent<PlayerSniper_Movement>().SetZoomOffset(-70f);
            m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(0.04f);
            m_player.GetComponent<PlayerSniper_Movement>().SetTurnPersist(true);
            m_scope.gameObject.SetActive(true);
            m_model.gameObject.SetActive(false);
        } else {
            m_player.GetComponent<PlayerSniper_Movement>().SetZoomOffset(0f);
            m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1f);
            m_player.GetComponent<PlayerSniper_Movement>().SetTurnPersist(false);
            m_scope.gameObject.SetActive(false);
            m_model.gameObject.SetActive(true);
        }

        //---------------------- IDLE building FUNCTION ----------------------
        if (m_usestate == UseState.NORMAL) {

            m_barrelSmokeEffect.m_burn = false;

            if (!m_busy) {
                // Each frame adds deltaTime times a factor in [0.5, 1.5]. The 1.75 threshold is
                // therefore reached after roughly 1.2 to 3.5 s, and 3.25 after roughly 2.2 to 6.5
                // s.
                m_busyTimer += Time.deltaTime * (Random.value + 0.5f);
                if (m_busyTimer > 1.75f && m_holdstate == HoldState.BUSY) {
                    m_holdstate = HoldState.RELAX;
                }
                if (m_busyTimer > 3.25f && m_holdstate == HoldState.AIM) {
                    m_holdstate = HoldState.RELAX;
                }

                //force AIM as good measure
                if (Input.GetAxis("Aim") > 0.5f || Input.GetAxis("Fire") > 0.5f) {
                    // Aim or Fire input pulls any non-aiming pose, BUSY included, back to AIM and
                    // restarts the idle timer.
                    if (m_holdstate != HoldState.AIM
                        && m_holdstate != HoldState.SCOPE
                        && m_holdstate != HoldState.FIRE
                        && m_holdstate != HoldState.SCOPE_FIRE) {

                        m_busyTimer = 0f;
                        m_holdstate = HoldState.AIM;
                    }
                }

                if (Input.GetAxis("Aim") > 0.5f) {
                    // SCOPE needs AIM to be at least half blended first, then holds for as long as
                    // Aim stays pressed; releasing Aim drops back to AIM.
                    if ((m_holdstate == HoldState.AIM && m_offset_lerp > 0.5f) || m_holdstate == HoldState.SCOPE) {
                        m_busyTimer = 0f;
                        m_holdstate = HoldState.SCOPE;
                    }
                } else if (m_holdstate == HoldState.SCOPE) {
                    m_holdstate = HoldState.AIM;
                }

                // Recoil ends when the FIRE blend nearly completes. The bolt cycle then starts,
                // and clearing m_spinBullet snaps the previously ejected bullet back into the
                // rifle.
                if (m_holdstate == HoldState.FIRE || m_holdstate == HoldState.SCOPE_FIRE) {
                    if (m_offset_lerp >= 0.99f) {
                        m_spinBullet = false;
                        m_holdstate = HoldState.BOLT;
                        m_usestate = UseState.BOLT;
                    }
                }

                // A shot's recoil is left to settle, so a blocked rifle still hands over to the bolt.
                if (m_blocked && m_holdstate != HoldState.BUSY && m_holdstate != HoldState.RELAX
                    && m_holdstate != HoldState.FIRE && m_holdstate != HoldState.SCOPE_FIRE) {
                    m_holdstate = HoldState.RELAX;
                }

                // Firing needs AIM at least half blended, or SCOPE with no blend check. The switch
                // to FIRE leaves both poses, so one press fires only one shot.
                if ((m_holdstate == HoldState.AIM && m_offset_lerp > 0.5f) || m_holdstate == HoldState.SCOPE) {
                    if (Input.GetAxis("Fire") > 0.5f) {
                        GameObject soundholder = new GameObject();
                        // The sound holder sits 1.2 units behind the rifle and is parented to it
                        // so it moves with the rifle; KillOnSoundEnd removes the holder once the
                        // clip stops.
                        soundholder.transform.position = transform.position - transform.rotation * Vector3.forward * 1.2f;
                        soundholder.transform.parent = transform;
                        AudioSource readysound_source = soundholder.AddComponent<AudioSource>();
                        readysound_source.clip = m_sndGunFire;
                        readysound_source.minDistance = 8f;
                        readysound_source.maxDistance = 200f;
                        readysound_source.rolloffMode = AudioRolloffMode.Logarithmic;
                        readysound_source.dopplerLevel = 0f;
                        readysound_source.spread = 120f;
                        readysound_source.volume = 2f;
                        readysound_source.Play();
                        soundholder.AddComponent<KillOnSoundEnd>();

                        //SHOOT SHIT YO
                        RaycastHit hit_blood;
                        // The hit ray runs 1500 units from the camera and tests layer 10 only. The
                        // blood effect faces the surface normal and is removed after 5 s.
                        if (Physics.Raycast(m_camera.position, m_camera.rotation * Vector3.forward, out hit_blood, 1500f, (1 << 10))) {
                            GameObject blooddrop = (GameObject)Instantiate(m_fxBloodEffect, hit_blood.point, Quaternion.FromToRotation(Vector3.forward, hit_blood.normal));
                            Destroy(blooddrop, 5f);

                            if(hit_blood.transform.GetComponent<AlienCore>()) {
                                hit_blood.transform.GetComponent<AlienCore>().Shot = true;
                            }
                        }

                        m_player.GetComponent<PlayerSniper_Movement>().PunchView(new Vector3(-10f, 0f, Random.Range(-3f, 3f)));
                        Vector3 kickangle = Random.onUnitSphere;
                        // onUnitSphere gives each component in [-1, 1], so subtracting 5 puts x in
                        // [-6, -4]; with z zeroed, every kick has a similar x tilt and a random y.
                        kickangle.x -= 5f;
                        kickangle.z = 0f;
                        m_player.GetComponent<PlayerSniper_Movement>().KickView(kickangle);


                        m_holdstate = HoldState.FIRE;
                    }
                }
            }
        }

        //---------------------- BOLT FUNCTION ----------------------
        else if (m_usestate == UseState.BOLT || m_usestate == UseState.BOLT_CLOSE) {

            // Holding the timer at zero means the idle countdown starts fresh when the bolt cycle
            // ends.
            m_busyTimer = 0f;

            // Busy or blocked pauses the stroke in BUSY without leaving the bolt UseState, so the
            // bolt resumes from where it stopped once both clear.
            if (m_busy || m_blocked) {
                m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1f);
                m_holdstate = HoldState.BUSY;
            } else {

                // After a scoped shot, the bolt waits until Aim is released.
                if (m_holdstate == HoldState.SCOPE_FIRE) {
                    Debug.Log("Woop.");

                    if (Input.GetAxis("Aim") < 0.5f) {
                        m_holdstate = HoldState.BOLT;
                    }
                } else {
                   
                    // Slow turning lets the mouse mostly drive the bolt; this overrides the speed
                    // of 1 set by the zoom block earlier in the same frame.
                    m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(0.1f);

                    m_holdstate = HoldState.BOLT;

                    Vector3 mouse_delta = Vector3.zero;

                    mouse_delta.x -= (Input.GetAxis("TurnY") * 4f + Input.GetAxis("TurnY_JS") * Time.deltaTime * 100f) * 5f;
                    mouse_delta.y += (Input.GetAxis("TurnX") * 4f + Input.GetAxis("TurnX_JS") * Time.deltaTime * 100f) * 5f;

                    // Per-frame movement is capped at 480 units per second. At 60 fps the cap is
                    // 8, which moves the bolt at most 0.016 along z, so the 0.382 stroke takes at
                    // least about 0.4 s each way.
                    mouse_delta.x = Mathf.Min(Mathf.Abs(mouse_delta.x), 480f * Time.deltaTime) * Mathf.Sign(mouse_delta.x);
                    mouse_delta.y = Mathf.Min(Mathf.Abs(mouse_delta.y), 480f * Time.deltaTime) * Mathf.Sign(mouse_delta.y);

                    Vector3 pos = m_bolt.localPosition;
                    pos.z += mouse_delta.y * 0.002f;

                    if (m_usestate == UseState.BOLT) {

                        m_barrelSmokeEffect.m_burn = true;

                        // This test runs before the clamp below, so the bolt must be pushed past
                        // its open stop at 0.631 to trigger it. Opening starts the bullet spin and
                        // plays the open sound 0.1 units ahead of the rifle.
                        if (pos.z > 0.631f) {
                            m_usestate = UseState.BOLT_CLOSE;

                            m_spinBullet = true;

                            GameObject boltsoundhold = new GameObject();
                            boltsoundhold.transform.position = transform.position + transform.rotation * Vector3.forward * 0.1f;
                            boltsoundhold.transform.parent = transform;
                            AudioSource boltsound_source = boltsoundhold.AddComponent<AudioSource>();
                            boltsound_source.clip = m_sndBoltOpen;
                            boltsound_source.minDistance = 8f;
                            boltsound_source.maxDistance = 200f;
                            boltsound_source.rolloffMode = AudioRolloffMode.Logarithmic;
                            boltsound_source.dopplerLevel = 0f;
                            boltsound_source.spread = 120f;
                            boltsound_source.Play();
                            boltsoundhold.AddComponent<KillOnSoundEnd>();
                        }
                    } else if (m_usestate == UseState.BOLT_CLOSE) {

                        m_barrelSmokeEffect.m_burn = false;

                        // Closing needs the reverse push past 0.249. The rifle then returns to
                        // NORMAL, in SCOPE if Aim is held and otherwise in AIM.
                        if (pos.z < 0.249f) {
                            if (Input.GetAxis("Aim") > 0.5f) {
                                m_holdstate = HoldState.SCOPE;
                            } else {
                                m_holdstate = HoldState.AIM;
                            }
                            m_usestate = UseState.NORMAL;
                            m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1f);

                            GameObject boltsoundhold = new GameObject();
                            boltsoundhold.transform.position = transform.position + transform.rotation * Vector3.forward * 0.1f;
                            boltsoundhold.transform.parent = transform;
                            AudioSource boltsound_source = boltsoundhold.AddComponent<AudioSource>();
                            boltsound_source.clip = m_sndBoltClose;
                            boltsound_source.minDistance = 8f;
                            boltsound_source.maxDistance = 200f;
                            boltsound_source.rolloffMode = AudioRolloffMode.Logarithmic;
                            boltsound_source.dopplerLevel = 0f;
                            boltsound_source.spread = 120f;
                            boltsound_source.Play();
                            boltsoundhold.AddComponent<KillOnSoundEnd>();
                        }
                    }

                    // Keeps the stored bolt position between the closed stop 0.249 and the open
                    // stop 0.631.
                    pos.z = Mathf.Max(0.249f, Mathf.Min(0.631f, pos.z));

                    m_bolt.localPosition = pos;

                }
            }

        }


        // Unparenting makes the bullet's local pose its world pose; each frame it drifts along its
        // own right axis at 1.7 units per second.
        if (m_spinBullet) {
            m_bullet.parent = null;
            m_spinBulletTime += Time.deltaTime;
            Vector3 dropdown = m_bullet.localPosition;
            dropdown += m_bullet.rotation * Vector3.right * Time.deltaTime * 1.7f;
            // This y step is added every frame with t as the spin time. It stays positive while t
            // is below 0.5 / 2.24, about 0.22 s, then turns negative and grows, so the bullet
            // rises briefly and then falls faster. At t = 0.1 the step is 0.05 - 0.0224 = 0.0276.
            dropdown.y += 0.5f * m_spinBulletTime - 2.24f * m_spinBulletTime * m_spinBulletTime;
            m_bullet.localPosition = dropdown;
            m_bullet.localRotation *= Quaternion.Euler(m_spinBulletAmount * Time.deltaTime, 0f, 0f);
        } else {
            // While not spinning, the bullet is put back under the model at the pose captured in
            // Start, every frame.
            m_spinBulletTime = 0f;
            m_bullet.parent = m_bulletRef;
            m_bullet.localPosition = m_bulletRefPosition;
            m_bullet.localRotation = m_bulletRefRotation;
            m_spinBulletAmount = Random.Range(-180f, 180f);
        }

    }

    /// <summary>
    /// Runs after every Update, so it poses the rifle for the state chosen this frame and leaves
    /// m_offset_lerp for the next Update to read.
    /// </summary>
    void LateUpdate() {

        //MODE HANDLER

        Quaternion rot = Quaternion.identity;
        Vector3 pos = Vector3.zero;

        // On a state change, the pose shown last frame becomes the new start, so an interrupted
        // blend carries on from where it was.
        if (m_holdstate_previous != m_holdstate) {
            m_offset_rotation_hold = m_offset_rotation;
            m_offset_position_hold = m_offset_position;
            m_offset_lerp = 0f;
            m_holdstate_previous = m_holdstate;
        }
        m_offset_lerp = Mathf.Min(m_offset_lerp + Time.deltaTime * 2f, 1f);


        // Each pose is a rotation applied after the camera rotation plus a position offset in the
        // rifle's resulting frame.
        if (m_holdstate == HoldState.AIM) {
            rot = Quaternion.Euler(0f, 180f, 0f);
            pos = new Vector3(-0.7f, -0.5f, -1.7f);
        }

        else if (m_holdstate == HoldState.SCOPE || m_holdstate == HoldState.SCOPE_FIRE) {
            if (m_holdstate == HoldState.SCOPE_FIRE) {
                m_offset_lerp = 1f;
            }
            rot = Quaternion.Euler(0f, 180f, 0f);
            pos = new Vector3(0f, 0f, -1.3f);
        }

        else if (m_holdstate == HoldState.BOLT) {
            rot = Quaternion.Euler(20f, 110f, 0f);
            pos = new Vector3(-0.7f, 0.1f, -0.7f);
        }

        else if (m_holdstate == HoldState.RELAX) {
            rot = Quaternion.Euler(0f, 120f, 0f);
            pos = new Vector3(-0.7f, -0.5f, -0.7f);
        }

        else if (m_holdstate == HoldState.BUSY) {
            rot = Quaternion.Euler(80f, 180f, -10f);
            pos = new Vector3(-1f, -0.7f, 1f);
        }

        else if (m_holdstate == HoldState.FIRE) {
            // FIRE starts its blend at no less than 0.2 and adds a second 2-per-second step on top
            // of the one above, so the recoil pose completes in about 0.2 s instead of 0.5 s.
            m_offset_lerp = Mathf.Max(m_offset_lerp, 0.2f);
            m_offset_lerp = Mathf.Min(m_offset_lerp + Time.deltaTime * 2f, 1f);
            rot = Quaternion.Euler(15f, 180f, 0f);
            pos = new Vector3(-0.5f, -0.2f, 0f);
        }


        // SmoothStep eases the blend: lerp 0.5 stays 0.5, while 0.25 becomes 0.15625.
        float fac = Mathf.SmoothStep(0f, 1f, m_offset_lerp);
        m_offset_rotation = Quaternion.Slerp(m_offset_rotation_hold, rot, fac);
        m_offset_position = Vector3.Lerp(m_offset_position_hold, pos, fac);


        transform.rotation = m_camera.rotation * m_offset_rotation;

        //---------------------- AIM BOB ----------------------
        float eyebob = Mathf.Sin(Time.time) * 0.02f;
        // The rifle anchors on the player's horizontal position at camera height. That height gets
        // a bob of up to 0.02 from a sine of game time, and the same bob is added again inside the
        // rotated offset.
        Vector3 eyeposf = m_player.position;
        eyeposf.y = m_camera.position.y + eyebob;
        eyeposf += transform.rotation * (m_offset_position + new Vector3(0f, eyebob, 0f));
        transform.position = eyeposf;

        // In the scope poses, the result is pulled by the same blend factor toward a point 1.1
        // units ahead of the camera.
        if (m_holdstate == HoldState.SCOPE || m_holdstate == HoldState.SCOPE_FIRE) {
            transform.position = Vector3.Lerp(
                transform.position,
                m_camera.position - m_camera.rotation * new Vector3(0f, 0f, -1.1f),
                fac
            );
        }

    }
}
