/*
 * Plays named sound effects and background music through AudioSource components that it adds to
 * its own GameObject as needed. Effects share a growing pool of sources that PlaySound walks
 * round-robin, while each music track number owns one source kept in BGMTracks. The properties and
 * volume methods push the stored SFX and BGM levels to existing sources, and music playback reads
 * BGMValue when it starts. Awake must run before PlaySound, since it fills the name-to-clip
 * dictionary that PlaySound checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    // Variable
    private float BGMValue;
    private float SFXValue;
    private float ADSFXValue;

    #region [PROPERTY]
    public float _BGMValue
    {
        get { return BGMValue; }
        set
        {
            BGMValue = value;
            BGMVolumeControl(value);
        }
    }
    public float _SFXValue
    {
        get { return SFXValue; }
        set
        {
            SFXValue = value;
            SFXVolumeControl(value);
        }
    }
    #endregion

    [SerializeField]
    private List<AudioClip> audios = new List<AudioClip>();
    [SerializeField]
    private List<AudioClip> audiosBGM = new List<AudioClip>();

    private List<Tracks> BGMTracks = new List<Tracks>();
    private List<AudioSource> listAudios = new List<AudioSource>();
    private List<AudioSource> audioSource = new List<AudioSource>();
    private Dictionary<string, AudioClip> AudioDic = new Dictionary<string, AudioClip>();

    public int sourceNumber;

    private List<AudioSource> fordestroy = new List<AudioSource>();

    public int playingCout;

    private class Tracks
    {
        public Tracks(int number,AudioSource soc)
        {
            trackNumber = number;
            source = soc;
        }

        public AudioSource source = new AudioSource();
        public int trackNumber;
    }

    public override void Awake()
    {
        base.Awake();

        listAudios = new List<AudioSource>();

        AudioClassProcess();

        foreach (AudioClip audio in audios)
        {
            // Clip names become keys, so two clips with the same name make Dictionary.Add throw.
            AudioDic.Add(audio.name, audio);
        }

        VolumeControl(1f);
    }

    void AudioClassProcess()
    {
         audioSource = new List<AudioSource>();
 
        sourceNumber = 0;
    }

    /// <summary>
    /// Uses the source at the round-robin cursor; if that source is busy, the cursor advances and
    /// the method calls itself for the next one. playingCout counts busy sources met since the last
    /// source was added, and reaching the pool size adds a source. With one busy source,
    /// playingCout becomes 1, equal to the count, so a second source is added and the recursive
    /// call plays on it.
    /// </summary>
    public bool PlaySound(string _str, bool _loop = false, float _volume = 1f) //넘겨받는 스트링
    {
        if (!AudioDic.ContainsKey(_str))
        {
            print("사운드 키값 오류: " + _str);
            return false;
        }

        if(audioSource.Count == 0)
        {
            audioSourceAdd();
        }
        
        AudioSource empty = audioSource[sourceNumber];
        
        if (empty.isPlaying)
        {
            sourceNumber++;
            playingCout++;
            if(audioSource.Count == playingCout)
            {
                audioSourceAdd();
            }

            if (sourceNumber >= audioSource.Count)
                sourceNumber = 0;
            PlaySound(_str, _loop, _volume);
        }
        else
        {
            fordestroy.Add(empty);
            empty.playOnAwake = false;
            empty.clip = AudioDic[_str];
            empty.loop = _loop;

            // Both branches give the source _volume; an SFX level of zero or below then forces
            // silence whatever volume was requested.
            if (_volume != SFXValue) {
                empty.volume = _volume;
            }
            else {
                empty.volume = SFXValue;
            } 
            
            if (SFXValue <= 0)
            {
                empty.volume = 0;
            }

            empty.Play();
            // Each played source is appended, so listAudios can hold the same source several times
            // until AllStop clears it.
            listAudios.Add(empty);
            sourceNumber++;

            if (sourceNumber >= audioSource.Count) {
                sourceNumber = 0;
            }
        }

        return true;
    }

    private void audioSourceAdd()
    {
        audioSource.Add(this.gameObject.AddComponent<AudioSource>());
        playingCout = 0;
    }

    public void VolumeControl(float _volume)
    {
        _SFXValue = _volume;
        _BGMValue = _volume;
    }
    /// <summary>
    /// Overwrites the volume of every pooled effect source, including per-call volumes set by
    /// PlaySound.
    /// </summary>
    public void SFXVolumeControl(float _volume)
    {
        foreach (AudioSource source in audioSource)
        {
            source.volume = _volume;
        }
        SFXValue = _volume;
    }
    public void BGMVolumeControl(float _volume)
    {
        BGMValue = _volume;
        for (int i = 0; i < BGMTracks.Count; i++)
        {
            BGMTracks[i].source.volume = _volume;
        }
    }

    public float GetSFXVolume()
    {
        return SFXValue;
    }
    public float GetBGMVolume()
    {
        return BGMValue;
    }

    public void ADMute()
    {
        VolumeControl(0);
    }

    /// <summary>
    /// Restores full volume only for channels whose saved user setting is 1 or more; the others
    /// keep the zero level that ADMute set.
    /// </summary>
    public void ADUnMute()
    {
        if (UserData.data.SFX >= 1)
            SFXVolumeControl(1f);
        if (UserData.data.BGM >= 1)
            BGMVolumeControl(1f);
    }

    public void SFXStop()
    {
        foreach (var listAudio in listAudios)
        {
            listAudio.Stop();
        }
    }

    public void ChangeBGM(string _str, int track = 0)
    {
        // Creates the track's source on first use; a clip name missing from audiosBGM leaves the
        // clip null.
        Tracks tempTrack = BGMTracks.Find((x => x.trackNumber == track));
        if (tempTrack == null)
        {            
            Tracks _source = new Tracks(track, this.gameObject.AddComponent<AudioSource>());

            _source.source.clip = audiosBGM.Find((x => x.name == _str));

            BGMTracks.Add(_source);
        }
        else
            tempTrack.source.clip = audiosBGM.Find((x => x.name == _str));    
    }

    public void BGMPlay(int track = 0, bool loop = true)
    {
        Tracks tempTrack = BGMTracks.Find((x => x.trackNumber == track));

        if(tempTrack == null)
        {
            // A track that ChangeBGM has not created gets a new source with no clip assigned.
            Tracks _source = new Tracks(track, this.gameObject.AddComponent<AudioSource>());

            _source.source.volume = BGMValue;
            _source.source.loop = loop;
            _source.source.Play();

            BGMTracks.Add(_source);
        }
        else
        {
            tempTrack.source.volume = BGMValue;
            tempTrack.source.loop = loop;
            tempTrack.source.Play();
        }
    }

    public void BGMStop(int track = 0)
    {
        Tracks tempTrack = BGMTracks.Find((x => x.trackNumber == track));
        if (tempTrack == null)
        {
            return;
        }
        else
        {
            tempTrack.source.Stop();
        }

    }

    public void AllStop()
    {
        SFXStop();
        listAudios.Clear();
        for (int i = 0; i < BGMTracks.Count; i++)
        {
            BGMTracks[i].source.Stop();
        }
    }

    /// <summary>
    /// Matches listAudios by the component's name, which in Unity is its GameObject's name, and
    /// pooled sources by clip name; the second pass also turns looping off.
    /// </summary>
    public void StopSound(string _str)
    {
        foreach (AudioSource source in listAudios)
        {
            if (source.name == _str)
            {
                if (source.isPlaying) //플레이 중이면, 정지!
                {
                    source.Stop();
                }
            }
        }

        foreach (AudioSource source in audioSource)
        {
            if (source.clip)
                if (source.clip.name == _str)
                {
                    source.loop = false;
                    source.Stop();
                }
        }
    }
}
