/*
 * Routes game audio to separate AudioSources and plays voice lines from shuffled clip pools. Each
 * pool is shuffled in place and walked with its own pointer through PlayRandomFromArray, which
 * reshuffles the pool when the pointer wraps, so each clip is picked once per pass. The guy, robot
 * and boss channels gate one another through AnyClipPlaying, so a new voice line, spawn sound or
 * queued music track starts only when none of the three is playing. Sound effects and direct music
 * changes ignore that gate. The volume setters turn a linear 0–1 value into mixer decibels.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other classes reach the manager through it.
    /// </summary>
    public static AudioManager instance = null;
    public AudioMixer audioMixer;
    /// <summary>
    /// Non-null while the BossDieSound sequence runs; cleared when it ends.
    /// </summary>
    public Coroutine bossDiedSoundPlaying;

    // audio sources for random permuatations
    public AudioClip[] randomGuyTauntsPregame;
    public AudioClip[] randomGuyTauntsBossPregame;
    public AudioClip[] randomGuyTauntsRobotsDead;
    public AudioClip[] randomGuyDeadTauntsBoss;
    public AudioClip[] randomRobotTauntsPregame;
    public AudioClip[] randomRobotTauntsGuyDead;
    public AudioClip[] randomBossTauntsGettingHit;
    public AudioClip[] randomMusicTracks;

    //private counters for random iteration
    private int musicPointer = 0;
    /// <summary>
    /// Each pointer is the index of the next clip in its matching pool and must stay below that
    /// pool's length.
    /// </summary>
    private int guyTauntPrePointer = 0;
    private int guyTauntDeadPointer = 0;
    private int RobotTauntPrePointer = 0;
    private int RobotTauntDeadPointer = 0;
    private int bossGettingHitPointer = 0;
    private int guyTauntBossPointer = 0;
    private int guyDeadBossTauntPointer = 0;

    // misc. audio clips
    public AudioClip freeGuySound;
    public AudioClip highScore;
    public AudioClip shouldntHaveComeBack;
    public AudioClip gameOver;
    public AudioClip chicken;
    public AudioClip shotHimself;
    public AudioClip bladeFury;
    public AudioClip furyTheme;
    public AudioClip beatBoss;
    public AudioClip nuke;
    public AudioClip speed;
    public AudioClip bossDie1;
    public AudioClip bossDie2;
    public AudioClip bossMinions;
    public AudioClip otto;

    // AudioSource Mappings
    [Header("AudioSource Mappings")]
    public AudioSource guyTalk;
    public AudioSource specialEffects;
    public AudioSource laserSounds;
    public AudioSource robotTalk;
    public AudioSource musicTrack;
    public AudioSource spawnSounds;
    public AudioSource bossTalk;

    public enum sources
    {
        guy,
        robot,
        music,
        boss

    };

    public void Awake()
    {
        instance = this;
        // Shuffling here puts the first pass through each pool in random order as well.
        ShuffleArrayTracks(); 
    }

    // Update is called once per frame
    public void Update()
    {
    }
    public void OnDestroy()
    {
    }

    public void ShuffleArrayTracks()
    {

        ShuffleSounds(randomGuyTauntsBossPregame);
        ShuffleSounds(randomBossTauntsGettingHit);
        ShuffleSounds(randomGuyTauntsPregame);
        ShuffleSounds(randomGuyTauntsRobotsDead);
        ShuffleSounds(randomRobotTauntsPregame);
        ShuffleSounds(randomRobotTauntsGuyDead);
        ShuffleSounds(randomMusicTracks);
        ShuffleSounds(randomGuyDeadTauntsBoss);

        // Pointers are reset together with the shuffle, so every pool starts a fresh pass.
        musicPointer = 0;
        guyTauntPrePointer = 0;
        guyTauntDeadPointer = 0;
        RobotTauntPrePointer = 0;
        RobotTauntDeadPointer = 0;
        bossGettingHitPointer = 0;
        guyTauntBossPointer = 0;
        guyDeadBossTauntPointer = 0;
    }

    public void PregameTaunt()
    {
        if(AnyClipPlaying () == false)
        {
            // With int arguments Range excludes 100, so 60 of the 100 values (0–59) pick the guy:
            // a 60/40 split.
            if (UnityEngine.Random.Range(0, 100) < 60)
            {
                PlayRandomGuyTauntPregame();
            }
            else
            {
                PlayRandomRobotTauntPregame();
            }
        }
    }
	
	public void PlayOttoSound()
	{
		PlaySFXSound(otto);
	}
	
	public void StopOttoSound()
	{
		specialEffects.Stop();
	}

    public void PlayGuyTauntBossPregame()
    {
        if (AnyClipPlaying() == false)
        {
            guyTauntBossPointer = PlayRandomFromArray(randomGuyTauntsBossPregame, guyTauntBossPointer, sources.guy);
        }
    }

    public void PlayBossGettingHit()
    {
        if (AnyClipPlaying() == false)
        {
            bossGettingHitPointer = PlayRandomFromArray(randomBossTauntsGettingHit, bossGettingHitPointer, sources.boss);
        }
    }

    public void PlayRandomGuyTauntPregame()
    {
        if(AnyClipPlaying() == false)
        {
            guyTauntPrePointer = PlayRandomFromArray(randomGuyTauntsPregame, guyTauntPrePointer, sources.guy);
        }
    }

    public void PlayRandomGuyTauntRobotsDead()
    {
        if (AnyClipPlaying() == false)
        {
            guyTauntDeadPointer = PlayRandomFromArray(randomGuyTauntsRobotsDead, guyTauntDeadPointer, sources.guy);
        }
    }

    public void PlayRandomMusicTrack()
    {
        // Each call starts its own waiting coroutine. If several calls come before the voices go
        // quiet, each one then plays a track and advances the music pointer, and the last to run
        // leaves its clip playing.
        StartCoroutine(WaitToPlayMusic());
    }

    private IEnumerator WaitToPlayMusic()
    {
        while (AnyClipPlaying())
        {
            // Music is not part of AnyClipPlaying, so this loop waits only on the three voice
            // channels.
            yield return new WaitForSeconds(0.01f);
        }
        musicPointer = PlayRandomFromArray(randomMusicTracks, musicPointer, sources.music);
    }

    public void PlayRandomPlayerDiedTaunt()
    {
        if (AnyClipPlaying() == false)
        {
            RobotTauntDeadPointer = PlayRandomFromArray(randomRobotTauntsGuyDead, RobotTauntDeadPointer, sources.robot);
        }
    }

    public void PlayRandomPlayerDiedBossTaunt()
    {
        if (AnyClipPlaying() == false)
        {
            guyDeadBossTauntPointer = PlayRandomFromArray(randomGuyDeadTauntsBoss, guyDeadBossTauntPointer, sources.boss);
        }
    }
	
	

    public void PlayRandomRobotTauntPregame()
    {
        if (AnyClipPlaying() == false)
        {
            RobotTauntPrePointer = PlayRandomFromArray(randomRobotTauntsPregame, RobotTauntPrePointer, sources.robot);
        }
    }

    public int PlayRandomFromArray(AudioClip[] source, int pointer, sources type)
    {
        // A null or empty pool plays nothing and returns the pointer unchanged.
        if (source != null && source.Length > 0)
        {
            // The pointer must be a valid index into source.
            switch (type)
            {
                case sources.guy:
                    PlayPlayerSound(source[pointer]);
                    break;
                case sources.robot:
                    PlayRobotSound(source[pointer]);
                    break;
                case sources.music:
                    PlayMusicTrack(source[pointer]);
                    break;
                case sources.boss:
                    PlayBossSound(source[pointer]);
                    break;
            }

            //deal with incrementing and re-ordering
            pointer++;
            if (pointer > (source.Length - 1))
            {
                pointer = 0;
                ShuffleSounds(source);
            }
        }
        return pointer;
    }

    public void PlaySFXSound(AudioClip sound)
    {
        if (sound != null)
        {
            // No gate: effects overlap voice lines and each other through PlayOneShot.
            specialEffects.PlayOneShot(sound);
        }
    }
    public void PlayRobotSound(AudioClip sound)
    {
        if (AnyClipPlaying() == false)
        {
            if (sound != null)
            {
                robotTalk.PlayOneShot(sound);
            }
        }
    }

    public void FreeGuySound()
    {
        PlayPlayerSound(freeGuySound);
    }
    
    public void BossMinionsSound()
    {
        PlayPlayerSound(bossMinions);
    }

    public void BossDiedAlert()
    {
        // Keeping the handle lets other code see whether the two-part sequence is still running.
        bossDiedSoundPlaying = StartCoroutine(BossDieSound());
    }

    private IEnumerator BossDieSound()
    {
        if (bossDie1 != null)
        {
            // Plays straight on guyTalk and skips the AnyClipPlaying gate, so it overlaps any
            // voice line already playing.
            guyTalk.PlayOneShot(bossDie1);
        }
        // Waiting on guyTalk holds back the second clip until the first clip, and any other guy
        // line, has ended. If bossDie1 is missing, the loop passes at once unless the guy is
        // already talking.
        while (GuyTalking())
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (bossDie2 != null)
        {
            guyTalk.PlayOneShot(bossDie2);
        }
        while (GuyTalking())
        {
            yield return new WaitForSeconds(0.1f);
        }
        bossDiedSoundPlaying = null;
    }

    public void PlayFuryTheme()
    {
        PlayMusicTrack(furyTheme);
    }

    public void PlayBeatBossTheme()
    {
        PlayMusicTrack(beatBoss);
    }

    public void PlayNuke()
    {
        PlayPlayerSound(nuke);
    }

    public void PlaySpeed()
    {
        PlayPlayerSound(speed);
    }

    public void PlayPlayerSound(AudioClip sound)
    {
        if (AnyClipPlaying() == false)
        {
            if (sound != null)
            {
                guyTalk.PlayOneShot(sound);
            }
        }
    }

    public void PlayBossSound(AudioClip sound)
    {
        if (AnyClipPlaying() == false)
        {
            if (sound != null)
            {
                bossTalk.PlayOneShot(sound);
            }
        }
    }

    public void PlaySpawnSound(AudioClip sound)
    {
        // Only the voice channels gate this, so a spawn sound already playing on spawnSounds does
        // not block another.
        if (AnyClipPlaying() == false)
        {
            if (sound != null)
            {
                spawnSounds.PlayOneShot(sound);
            }
        }
    }

    public void PlayMusicTrack(AudioClip sound)
    {
        if (sound != null)
        {
            // Setting the clip and calling Play replaces whatever is on the music source and
            // starts it from the beginning, with no gate.
            musicTrack.clip = sound;
            musicTrack.Play();
        }
    }

    private void ShuffleSounds(AudioClip[] source)
    {
        if (source == null)
            return;
        // Runs two passes (t = 1 and 2). In each pass, position i swaps with r from Range(0, i),
        // whose int upper bound is exclusive, so r is always below i and no element swaps with
        // itself. Arrays of length 0 or 1 stay as they are. The caller's array is reordered in
        // place.
        for (int t = 1; t < 3; t++)
        {
            for (int i = source.Length - 1; i > 0; i--)
            {
                int r = UnityEngine.Random.Range(0, i);
                AudioClip tmp = source[i];
                AudioClip tmp2 = source[r];

                source[i] = tmp2;
                source[r] = tmp;
            }
        }
    }

    private bool IsGameOver()
    {
        // True once GameController.endOfGame is set, whatever it holds.
        if (GameController.endOfGame != null)
        {
            return true;
        }
        return false;
    }

    public void StopMusicTrack()
    {
        musicTrack.Stop();
    }

    public void resetMusicPointer()
    {
        // Resets only the music pointer; the pool keeps its current order.
        musicPointer = 0;
    }

    public bool AnyClipPlaying()
    {
        return RobotTalking() || GuyTalking() || BossTalking();
    }

    private bool GuyTalking()
    {
        return guyTalk.isPlaying;
    }

    private bool RobotTalking()
    {
        return robotTalk.isPlaying;
    }
    private bool BossTalking()
    {
        return bossTalk.isPlaying;
    }

    public void SetMusicVolume(float vol)
    {
        // Make sure the requested volume is within range. We can never
        // fully turn off the volume at this level.
        vol = Mathf.Clamp(vol, 0.0001f, 1.0f);

        // A log scale works best for audio.
        audioMixer.SetFloat("MusicVolume", (Mathf.Log10(vol) * 20));
    }
    /// <summary>
    /// Uses the same mapping as SetMusicVolume: 1.0 gives 0 dB, 0.5 about -6 dB, and the 0.0001
    /// floor gives -80 dB. SetFloat only changes a parameter exposed on the mixer under this name.
    /// </summary>
    public void SetMasterVolume(float vol)
    {
        vol = Mathf.Clamp(vol, 0.0001f, 1.0f);
        audioMixer.SetFloat("MasterVolume", (Mathf.Log10(vol) * 20));
    }
}
