/*
 * Keeps one music player alive across scene loads and switches its tracks. The first instance
 * persists; a later one, arriving with a new scene, hands its clip to the survivor and destroys
 * itself. Update starts or stops playback from GameManager.musicOn each frame. In the Spring and
 * SpringCarnival stages it alternates bird ambience with random stage tracks at random intervals,
 * fading out over three seconds before each switch.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
	public AudioClip TitleMusic;
	public AudioClip SpringBirds;
	public List<AudioClip> SpringTracks;
	public List<AudioClip> CarnivalTracks;
	public AudioClip WaterBossMusic;
	public AudioClip CreepyMusic;
	public float SpringTrackFrequencyMinSeconds = 200f;
	public float SpringTrackFrequencyMaxSeconds = 500f;
	float nextSpringTrackTime = -1f;
	public bool StartMusicAtRandomLocation;
	private static MusicManager _instance;
	public AudioSource audioSource;
	public static MusicManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<MusicManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		if (_instance != null)
		{
			if (this != _instance)
			{
				if (audioSource.clip != _instance.audioSource.clip)
				{
					// A scene that brings bird ambience does not interrupt a spring or carnival
					// track already playing; any other new clip replaces the current one.
					if ((audioSource.clip != SpringBirds) || (!SpringTracks.Contains(_instance.audioSource.clip) && !CarnivalTracks.Contains(_instance.audioSource.clip)) )
					{
						_instance.SetCurrentlyPlaying(audioSource.clip, StartMusicAtRandomLocation ? Random.Range(0f, audioSource.clip.length) : 0f);
					}
				}
				Destroy(gameObject);
			}
		} else
		{
			_instance = this;
			DontDestroyOnLoad(this);
		}
	}

	public void SetCurrentlyPlaying(AudioClip audioClip, float clipTime = 0f, float nextTrackTime = 0f)
	{
		// Only stops the player and sets the clip; Update starts it again on the next frame if
		// music is on.
		audioSource.Stop();
		audioSource.clip = audioClip;
		audioSource.time = clipTime;
		if (nextTrackTime > 0f)
		{
			nextSpringTrackTime = nextTrackTime;
		}
	}

	void Update()
	{
		if (audioSource != null)
		{
			if (GameManager.musicOn)
			{
				if (!audioSource.isPlaying)
				{
					audioSource.Play();
				}
			} else
			{
				if (audioSource.isPlaying)
				{
					audioSource.Stop();
				}
			}
			checkPlayRandomMusic();
		}
	}

	void checkPlayRandomMusic()
	{
		if (GameManager.musicOn) {
			if ((GameManager.CurrentStage == GameManager.Stage.Spring) || (GameManager.CurrentStage == GameManager.Stage.SpringCarnival) ) {
				if (audioSource.clip == SpringBirds) {
					// -1 means no switch is scheduled; the next switch is set 200 to 500 seconds
					// ahead with the default bounds.
					if (nextSpringTrackTime < 0f) {
						nextSpringTrackTime = Time.time + Random.Range (SpringTrackFrequencyMinSeconds, SpringTrackFrequencyMaxSeconds);
					} else if (Time.time >= nextSpringTrackTime) {
						if (Time.time - nextSpringTrackTime <= 3) {
							// Linear fade-out: with musicVolume 1, 1.5 s past the switch time the
							// volume is 0.5, and after 3 s the track changes at full volume.
							audioSource.volume = GameManager.musicVolume - (Time.time - nextSpringTrackTime) / 3;
						} else {
							if (GameManager.CurrentStage == GameManager.Stage.Spring) {
								SetCurrentlyPlaying (SpringTracks [Random.Range (0, SpringTracks.Count)], 0f, 0f);
							} else {
								SetCurrentlyPlaying (CarnivalTracks [Random.Range (0, CarnivalTracks.Count)], 0f, 0f);
							}
							audioSource.volume = GameManager.musicVolume;
							nextSpringTrackTime = Time.time + Random.Range (SpringTrackFrequencyMinSeconds, SpringTrackFrequencyMaxSeconds);
						}
					} else {
						audioSource.volume = GameManager.musicVolume;
					}
				} else {
					// If no switch was ever scheduled (-1), this test passes at once and the stage
					// track fades back to birds.
					if (Time.time >= nextSpringTrackTime) {
						if (Time.time - nextSpringTrackTime <= 3) {
							audioSource.volume = GameManager.musicVolume - (Time.time - nextSpringTrackTime) / 3;
						} else {
							SetCurrentlyPlaying (SpringBirds, 0f, 0f);
							audioSource.volume = GameManager.musicVolume;
							nextSpringTrackTime = Time.time + Random.Range (SpringTrackFrequencyMinSeconds, SpringTrackFrequencyMaxSeconds);
						}
					} else {
						audioSource.volume = GameManager.musicVolume;
					}
				}
			}
		}
	}
}
