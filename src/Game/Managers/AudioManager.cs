/*
 * One AudioSource plays music and a growing pool of extra sources plays sound effects. PlaySound
 * only schedules a start and stop time; Update starts and stops pooled sources when those times
 * arrive. Scene music is a playlist set by SetSceneMusics and started by PlayMusic(EMUSIC_SCENE);
 * when a track ends Update waits the interval and picks the next one.
 */
using System.Collections.Generic;
using UnityEngine;

// 声音管理: 背景音乐与音效,听不到声音,但保持播放状态
public class AudioManager : MonoBehaviour
{
	private class SoundPlay
	{
		public AudioSource source;
		public float fPlayTime = -1f;	// 延迟开始的时间
		public float fStopTime = -1f;	// 结束的时间
	}

	public float soundVolume = 1f;

	private AudioSource musicSource;
	private List<SoundPlay> sounds = new List<SoundPlay>();
	private EMUSIC_TYPE currMusicType;
	private string[] sceneMusics;
	private EMUSIC_PLAY_MODE musicMode;
	private float fMusicInterval;
	private int iMusicIndex = -1;
	private float fNextMusicTime = -1f;

	void Awake()
	{
		musicSource = gameObject.AddComponent<AudioSource>();
	}

	private AudioClip LoadClip(string strName)
	{
		return Resources.Load(Resource.R_DIR + Resource.AUDIO_DIR + strName, typeof(AudioClip)) as AudioClip;
	}

	// 播放音效, fDelay秒后开始, fLength>0时只播放这么长
	public void PlaySound(string strSound, float fDelay = 0f, float fLength = 0f)
	{
		if(strSound == null || strSound == string.Empty)
			return;
		// A source is reused only if it is silent and has no pending start; otherwise a new one is
		// added to this object.
		SoundPlay play = sounds.Find(s => !s.source.isPlaying && s.fPlayTime < 0);
		if(play == null)
		{
			play = new SoundPlay();
			play.source = gameObject.AddComponent<AudioSource>();
			sounds.Add(play);
		}
		play.source.clip = LoadClip(strSound);
		play.source.volume = soundVolume;
		play.fPlayTime = Time.time + fDelay;
		// Example: delay 0.5 at time 10 with a 2 second clip starts at 10.5 and stops at 12.5; a
		// missing clip gives a stop time equal to the start.
		play.fStopTime = play.fPlayTime + (fLength > 0 ? fLength : (play.source.clip != null ? play.source.clip.length : 0f));
	}

	public void SetSceneMusics(string[] musics, string strSwitchSound, EMUSIC_PLAY_MODE mode, float interval)
	{
		sceneMusics = musics;
		musicMode = mode;
		fMusicInterval = interval;
		iMusicIndex = -1;
		PlaySound(strSwitchSound);
	}

	public void PlayMusic(EMUSIC_TYPE type)
	{
		currMusicType = type;
		fNextMusicTime = -1f;
		switch(type)
		{
		case EMUSIC_TYPE.EMUSIC_LOGIN:
			PlayMusic(CommonSound.UI_LOGIN_MUSIC, true);
			break;
		case EMUSIC_TYPE.EMUSIC_BACK_TO_TOWN:
			PlayMusic(CommonSound.UI_HUICHENG, false);
			break;
		case EMUSIC_TYPE.EMUSIC_SCENE:
			if(sceneMusics == null || sceneMusics.Length < 1)
				return;
			// Sequential mode wraps, e.g. with three tracks index 2 moves to 0; SetSceneMusics
			// resets the index to -1 so the first pick is 0.
			iMusicIndex = musicMode == EMUSIC_PLAY_MODE.ERandom ? Random.Range(0, sceneMusics.Length) : (iMusicIndex + 1) % sceneMusics.Length;
			// A single track loops and keeps isPlaying true, so Update never queues a next track
			// for it.
			PlayMusic(sceneMusics[iMusicIndex], sceneMusics.Length == 1);
			break;
		}
	}

	private void PlayMusic(string strMusic, bool loop)
	{
		musicSource.Stop();
		musicSource.clip = LoadClip(strMusic);
		musicSource.loop = loop;
		musicSource.volume = soundVolume;
		musicSource.Play();
	}

	public void ClearAllAudio()
	{
		musicSource.Stop();
		// Clearing the playlist stops Update from restarting scene music.
		sceneMusics = null;
		foreach(SoundPlay s in sounds)
		{
			s.source.Stop();
			s.fPlayTime = s.fStopTime = -1f;
		}
	}

	void Update()
	{
		foreach(SoundPlay s in sounds)
		{
			if(s.fPlayTime >= 0 && Time.time >= s.fPlayTime)
			{
				s.source.Play();
				s.fPlayTime = -1f;
			}
			if(s.fPlayTime < 0 && s.fStopTime >= 0 && Time.time >= s.fStopTime)
			{
				s.source.Stop();
				s.fStopTime = -1f;
			}
		}
		// 场景音乐一首结束后,间隔一段时间播放下一首
		if(currMusicType == EMUSIC_TYPE.EMUSIC_SCENE && sceneMusics != null && !musicSource.isPlaying)
		{
			// The first silent frame only records when to play next; e.g. a track ending at 60
			// with interval 5 resumes at 65, in scaled time.
			if(fNextMusicTime < 0)
				fNextMusicTime = Time.time + fMusicInterval;
			else if(Time.time >= fNextMusicTime)
				PlayMusic(EMUSIC_TYPE.EMUSIC_SCENE);
		}
	}
}
