/*
 * Plays clips through a fixed pool of MaxChannels audio channels under per-type volume and
 * concurrency rules. Initialize builds the channel objects under this one and merges the
 * inspector's AudioTypeList into VolumeDict with defaults for missing types; it must run before
 * PlaySound or Update touch the pool. PlaySound picks a channel for a clip, honoring the type's
 * limit, and Update returns finished channels to the free pool by clearing their data.
 */
using UnityEngine;
using System.Collections.Generic;

[UseUxInspector]
public class SoundManager : UxSingletonBehaviour<SoundManager>
{

	public enum AudioType : int
	{
		AUDIOTYPE_MUSIC = 0,
		AUDIOTYPE_SFX = 1,
		AUDIOTYPE_MENU = 2,
		AUDIOTYPE_VOICE = 3,
		AUDIOTYPE_ENEMY = 4,
        AUDIOTYPE_PLAYER = 5
	}

    /// <summary>
    /// MaxSimultaneous 0 means no limit; AbortExisting lets a sound at the limit replace the oldest
    /// one of its type instead of being dropped.
    /// </summary>
    [System.Serializable]
    private class AudioTypeData
    {
        [SerializeField]
        public AudioType type;
        [SerializeField]
        public int MaxSimultaneous = 0;
        [SerializeField]
        public bool AbortExisting = false;
        [SerializeField]
        public float Volume = 1.0f;
    }

    [UxInspectInfo("Number of simultaneous audio files that can play")]
    [SerializeField]
	int MaxChannels;

	/// <summary>
	/// One pooled slot; a non-null data marks it busy, and Update clears it once its source stops
	/// playing.
	/// </summary>
	private class AudioChannel : UxBehaviour
    {
		public AudioClip clip;
		public AudioSource source;
        public AudioTypeData data;
        public float TimeStarted;

        public override void Initialize()
        {
            source = gameObject.AddComponent<AudioSource>();
        }
	}

	AudioChannel[] AudioChannels;

    [UnityEngine.SerializeField]
    [UxInspectInfo("The list of volumes and data for the different types")]
    private List<AudioTypeData> AudioTypeList;

    /// <summary>
    /// Filled by CreateVolumeDictionary with an entry for every AudioType, so PlaySound indexes it
    /// without a missing-key check.
    /// </summary>
    Dictionary<AudioType, AudioTypeData> VolumeDict = new Dictionary<AudioType, AudioTypeData>();

    public override void Initialize()
	{
        base.Initialize();
		transform.position = new Vector3(0.0f,0.0f,0.0f);

		GameObject AudioChannelsObject = new GameObject("AudioChannels");
		AudioChannelsObject.transform.position = new Vector3(0.0f,0.0f,0.0f);
		AudioChannelsObject.transform.parent = this.gameObject.transform;
		
		AudioChannels = new AudioChannel[MaxChannels];
		for (int Channel = 0;Channel < MaxChannels;++Channel)
        {
			GameObject AudioObject = new GameObject("Audio Channel "+Channel+": Stopped");
			AudioObject.transform.parent = AudioChannelsObject.transform;
			AudioObject.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            AudioChannels[Channel] = AudioObject.AddComponent<AudioChannel>();
        }
        CreateVolumeDictionary();
    }

    /// <summary>
    /// Later list entries of the same type overwrite earlier ones; types still missing get volume 1
    /// and no limit. A null or empty list leaves only the defaults.
    /// </summary>
    private void CreateVolumeDictionary()
    {
        // Build up our volume dictionary by type
        if (AudioTypeList == null)
        {
            AudioTypeList = new List<AudioTypeData>();
        }
        for (int i = 0; i < AudioTypeList.Count; ++i)
        {
            if (!VolumeDict.ContainsKey(AudioTypeList[i].type))
            {
                VolumeDict.Add(AudioTypeList[i].type, AudioTypeList[i]);
            }
            else
            {
                VolumeDict[AudioTypeList[i].type] = AudioTypeList[i];
            }
        }

        // Add a default value if not in the dictionary
        foreach(AudioType type in System.Enum.GetValues(typeof(AudioType)))
        {
            AudioTypeData NewData = new AudioTypeData();
            NewData.type = type;
            NewData.Volume = 1.0f;
            NewData.MaxSimultaneous = 0;

            if (!VolumeDict.ContainsKey(type))
            {
                VolumeDict.Add(type, NewData);
            }
        }
    }

	/// <summary>
	/// Frees each channel that holds data but whose source has stopped, renaming it and resetting
	/// its position so PlaySound can reuse it.
	/// </summary>
	public void Update()
    {
        if (AudioChannels == null)
        {
            return;
        }

        for (int Channel = 0; Channel < MaxChannels; ++Channel)
        {
            // Have a channel, check if it is done, if so, then reset it
            if (AudioChannels[Channel].source != null &&
                AudioChannels[Channel].data != null && 
                !AudioChannels[Channel].source.isPlaying)
            {
                AudioChannels[Channel].data = null;
                AudioChannels[Channel].clip = null;
                AudioChannels[Channel].source.clip = null;
                AudioChannels[Channel].gameObject.name = "Audio Channel " + Channel + ": Stopped";
                AudioChannels[Channel].transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }
    }

    /// <summary>
    /// With a limit, counts playing channels of this type and notes the oldest. E.g. limit 2 with
    /// AbortExisting and two playing, started at 3.0 and 5.0: the one from 3.0 is replaced; with
    /// only one playing, a free channel is used instead. At the limit without AbortExisting nothing
    /// plays, and if no channel is free the sound is skipped.
    /// </summary>
    public void PlaySound(AudioClip soundToPlay, AudioType audioType)
    {
        int ToUpdate = -1;

        if (soundToPlay == null)
        {
            return;
        }

        if (VolumeDict[audioType].MaxSimultaneous != 0)
        {
            // Check to see how many we already have playing...
            int NumPlaying = 0;
            float TimeStarted = 0.0f;
            for (int Channel = 0; Channel < MaxChannels; ++Channel)
            {
                if (AudioChannels[Channel].source.isPlaying &&
                    AudioChannels[Channel].data.type == audioType)
                {
                    // Tracks the oldest playing channel of this type. At the limit, AbortExisting
                    // replaces that channel; below it a free channel is used.
                    if (TimeStarted == 0.0f || TimeStarted > AudioChannels[Channel].TimeStarted)
                    {
                        TimeStarted = AudioChannels[Channel].TimeStarted;
                        ToUpdate = Channel;
                    }
                    NumPlaying++;
                }
            }
            if (NumPlaying >= VolumeDict[audioType].MaxSimultaneous && 
                !VolumeDict[audioType].AbortExisting)
            {
                return;
            }
            if (NumPlaying < VolumeDict[audioType].MaxSimultaneous)
            {
                ToUpdate = -1;
            }
        }


        if (ToUpdate < 0)
        {
            for (int Channel = 0; Channel < MaxChannels; ++Channel)
            {
                if (AudioChannels[Channel].data == null)
                {
                    ToUpdate = Channel;
                    break;
                }
            }
         }

        // The channel's data now points at the shared VolumeDict entry, marking it busy until
        // Update sees the source stop.
        if (ToUpdate >= 0)
        {
            // Update that channel!
            AudioChannels[ToUpdate].clip = soundToPlay;
            AudioChannels[ToUpdate].data = VolumeDict[audioType];
            AudioChannels[ToUpdate].TimeStarted = Time.time;

            AudioChannels[ToUpdate].source.clip = soundToPlay;
            AudioChannels[ToUpdate].source.volume = VolumeDict[audioType].Volume;
            AudioChannels[ToUpdate].source.Play();
        }
    }
}
