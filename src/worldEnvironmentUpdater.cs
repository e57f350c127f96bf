/*
 * Drives a day–night cycle from m_timeOfDay, which runs from 0 to 2400. Each Update it rotates the
 * sun, derives sun intensity, shadows and colour, sky background, fog and ambient light from the
 * sun's height, and balances two fill lights against it. It also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class worldEnvironmentUpdater : MonoBehaviour {
	
	protected Camera m_camera;
	protected Vector3 m_sun_dir;
	
	public Light m_lightSun;
	

	public float m_timeOfDay = 1400.0f;
	
	public Vector3 m_planarAnglePre = new Vector3(0, 25, 11);
	public Vector3 m_planarAnglePost = new Vector3(0, 25, 0);
	public Color m_skyColor = new Color(0.55f, 0.70f, 0.92f);
	public Color m_warmColor = new Color(0.60f, 0.50f, 0.30f);
	public Color m_coldColor = new Color(0.17f, 0.10f, 0.50f);
	
	public Light m_lightSecondaryWarm;
	public Light m_lightSecondaryCold;
	
	public Color m_skyColorNight = new Color(0.05f, 0.05f, 0.14f);
	public Color m_sunColorDawn = new Color(0.7f, 0.7f, 0.2f);
	public Color m_sunColorDusk = new Color(0.8f, 0.2f, 0.2f);
	
	// Use this for initialization
	void Start () {
		m_camera = GameObject.FindGameObjectWithTag("MainCamera").camera;
	}
	
	// Update is called once per frame
	void Update () {
		// Looked up again whenever missing, so lighting still updates if the camera reference was
		// not set.
		if(!m_camera)
		{
			m_camera = GameObject.FindGameObjectWithTag("MainCamera").camera;
		}
		
		// Maps time to sun pitch: 600 gives 0, 1400 gives 120, 1800 gives 180 degrees.
		float _delta_angle = (m_timeOfDay/2400.0f) * 360 - 90;
		m_lightSun.transform.rotation = Quaternion.Euler(m_planarAnglePre) * Quaternion.Euler(_delta_angle, 0, 0) * Quaternion.Euler(m_planarAnglePost);
		
		m_lightSecondaryWarm.transform.rotation = m_lightSun.transform.rotation * Quaternion.Euler(-104, 13, 13);
		m_lightSecondaryCold.transform.rotation = m_lightSun.transform.rotation * Quaternion.Euler(13, 104, -13);
		
		Vector3 _sun_dir = m_lightSun.transform.forward;
		// Driven by how far the sun points downward: straight down gives 2.2 clamped to 0.6,
		// horizontal gives 0.2.
		m_lightSun.intensity = Mathf.Clamp(-_sun_dir.y * 2.0f + 0.2f, 0,  0.6f);
		m_lightSun.shadowStrength = Mathf.Clamp(-_sun_dir.y * 4.0f, 0, 1);
		

		float _strength_yellow = Mathf.Clamp(-_sun_dir.y * 10, -10, 10);
		// Reaches 1 once the sun's forward y is -0.1 or lower.
		float _strength = Mathf.Clamp(_strength_yellow, 0.0f, 1.0f);
		m_lightSun.color = Color.Lerp(m_skyColor, Color.white, Mathf.Clamp(_strength*5.0f, 0,1));
		
		 
		
		if(m_timeOfDay < 1200.0f)
		    m_lightSun.color = Color.Lerp(m_sunColorDawn, m_lightSun.color, Mathf.Clamp((_strength - 0.4f)*2.0f, 0,1));
		else
		    m_lightSun.color = Color.Lerp(m_sunColorDusk, m_lightSun.color, Mathf.Clamp((_strength - 0.4f)*2.0f, 0,1));
		
		m_camera.backgroundColor = Color.Lerp(m_skyColorNight, m_skyColor, _strength);
		
		if(m_timeOfDay < 1200.0f)
		   m_camera.backgroundColor = Color.Lerp(m_camera.backgroundColor*0.5f + m_sunColorDawn, m_camera.backgroundColor, Mathf.Clamp(Mathf.Abs(_strength_yellow) * 0.5f - 0.4f, 0,1));
		else
		   m_camera.backgroundColor = Color.Lerp(m_camera.backgroundColor*0.5f + m_sunColorDusk, m_camera.backgroundColor, Mathf.Clamp(Mathf.Abs(_strength_yellow) * 0.5f - 0.4f, 0,1));
	     
		RenderSettings.fog = true;
        RenderSettings.fogMode = (FogMode)FogMode.Linear;
        RenderSettings.fogStartDistance = 10;// describes distance where fog starts working
        RenderSettings.fogEndDistance = m_camera.farClipPlane;//distance where fog effect is maximum
        RenderSettings.fogColor = m_camera.backgroundColor;
        // Ambient light is darkest when sun intensity is near 0.4.
        RenderSettings.ambientLight = m_camera.backgroundColor * Mathf.Abs(0.4f-m_lightSun.intensity) * 0.125f;
		
		
		m_lightSecondaryWarm.color = m_warmColor;
		m_lightSecondaryCold.color = m_coldColor;
		
		m_lightSecondaryWarm.intensity = Mathf.Clamp(m_lightSun.intensity, 0.05f, 0.3f);
		// The cold fill rises as the sun weakens, while the warm fill follows the sun, each
		// clamped to its own range.
		m_lightSecondaryCold.intensity = Mathf.Clamp(0.6f - m_lightSun.intensity, 0.1f, 0.3f);
	}
}
