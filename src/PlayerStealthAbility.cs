/*
 * Runs a timed stealth state fed by an energy pool. While active, energy drains at one unit per
 * second; while inactive, it refills after a delay at a rate that takes fullRecoveryTime to go
 * from empty to full. Update checks for death first, then reads the toggle input, then ticks
 * energy. Starting needs the normalized energy to reach a threshold, and stopping arms the
 * recovery delay. Start and stop also drive the optional effect object, particles and looping
 * audio, and each change is announced through OnStealthStateChanged and OnStealthEnergyChanged.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class PlayerStealthAbility : MonoBehaviour
{
    [Header("Input")]
    [SerializeField] private PlayerInputReader inputReader;
    [SerializeField] private PlayerHealth playerHealth;
    /// <summary>
    /// When false, pressing the input during stealth does nothing, so stealth ends only through
    /// running dry, death, an input lock, disabling or a direct StopStealth call.
    /// </summary>
    [SerializeField] private bool toggleMode = true;

    [Header("Energy")]
    [SerializeField] private StealthLevel stealthLevel = StealthLevel.Level1;
    /// <summary>
    /// Measured in seconds of stealth because the drain is one unit per second, so 4 gives four
    /// seconds from full.
    /// </summary>
    [SerializeField] private float maxStealthEnergy = 4f;
    [SerializeField] private float recoveryDelay = 1.5f;
    [SerializeField] private float fullRecoveryTime = 6f;
    /// <summary>
    /// With a max of 4 and 0.70, stealth can start only at 2.8 energy or more.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float minimumEnergyToStartNormalized = 0.70f;
    [SerializeField] private bool startFull = true;

    [Header("Effect")]
    [SerializeField] private GameObject stealthEffectObject;
    [SerializeField] private ParticleSystem stealthParticleSystem;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] stealthStartSounds;
    [SerializeField] private AudioClip[] stealthEndSounds;
    [SerializeField] private AudioClip stealthLoopSound;

    /// <summary>
    /// Recovery may begin once Time.time passes this value. Only StopStealth sets it; it starts at
    /// 0, so a fresh pool recovers at once.
    /// </summary>
    private float recoverAvailableTime;
    private bool inputLocked;

    public event Action<float, float> OnStealthEnergyChanged;
    public event Action<bool> OnStealthStateChanged;

    public StealthLevel CurrentLevel => stealthLevel;
    public bool IsStealthActive { get; private set; }
    public float MaxStealthEnergy => maxStealthEnergy;
    public float CurrentStealthEnergy { get; private set; }
    public float EnergyNormalized => maxStealthEnergy > 0f ? CurrentStealthEnergy / maxStealthEnergy : 0f;
    public float MinimumEnergyToStartNormalized => minimumEnergyToStartNormalized;
    public bool IsInputLocked => inputLocked;

    private void Reset()
    {
        inputReader = GetComponent<PlayerInputReader>();
        playerHealth = GetComponent<PlayerHealth>();
        audioSource = GetComponent<AudioSource>();
    }

    private void Awake()
    {
        if (inputReader == null) inputReader = GetComponent<PlayerInputReader>();
        if (playerHealth == null) playerHealth = GetComponent<PlayerHealth>();
        if (audioSource == null) audioSource = GetComponent<AudioSource>();

        // These repeat the OnValidate floors at runtime, keeping the divisions in EnergyNormalized
        // and TickEnergy away from zero.
        maxStealthEnergy = Mathf.Max(0.01f, maxStealthEnergy);
        fullRecoveryTime = Mathf.Max(0.01f, fullRecoveryTime);
        minimumEnergyToStartNormalized = Mathf.Clamp01(minimumEnergyToStartNormalized);

        // With startFull off, the property still holds its default 0 here, so the pool starts
        // empty.
        CurrentStealthEnergy = startFull ? maxStealthEnergy : Mathf.Clamp(CurrentStealthEnergy, 0f, maxStealthEnergy);
        SetEffectActive(false);
        RaiseEnergyChanged();
    }

    private void OnEnable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDeath += HandlePlayerDeath;
        }
    }

    private void OnValidate()
    {
        maxStealthEnergy = Mathf.Max(0.01f, maxStealthEnergy);
        recoveryDelay = Mathf.Max(0f, recoveryDelay);
        fullRecoveryTime = Mathf.Max(0.01f, fullRecoveryTime);
        minimumEnergyToStartNormalized = Mathf.Clamp01(minimumEnergyToStartNormalized);
    }

    private void Update()
    {
        // Death is checked every frame as well as through OnDeath. StopStealth returns at once
        // when inactive, so repeated calls change nothing.
        if (playerHealth != null && playerHealth.IsDead)
        {
            StopStealth();
            return;
        }

        // Input is handled before the tick, so stealth started this frame already drains this
        // frame.
        HandleInput();
        TickEnergy();
    }

    public bool TryStartStealth()
    {
        if ((playerHealth != null && playerHealth.IsDead) || IsStealthActive || !HasEnoughEnergyToStart()) return false;


        IsStealthActive = true;

        SetEffectActive(true);
        PlayRandomOneShot(stealthStartSounds);
        PlayLoop();
        OnStealthStateChanged?.Invoke(true);

        return true;
    }

    public void StopStealth()
    {
        if (!IsStealthActive) return;

        IsStealthActive = false;
        // Every stop, including running dry, delays recovery by recoveryDelay from now.
        recoverAvailableTime = Time.time + recoveryDelay;
        SetEffectActive(false);
        StopLoop();
        PlayRandomOneShot(stealthEndSounds);
        OnStealthStateChanged?.Invoke(false);
    }

    public void SetStealthLevel(StealthLevel level)
    {
        stealthLevel = level;
    }

    public void SetInputLocked(bool locked)
    {
        inputLocked = locked;
        // Locking ends an active stealth, but unlocking does not restart it.
        if (inputLocked) StopStealth();
    }

    public void AddMaxEnergy(float amount, bool fillAddedEnergy)
    {
        // Amounts of zero or less are ignored. With fill on, current energy rises by the same
        // amount, capped at the new max, so 3 of 4 plus 2 gives 5 of 6. Without fill no event is
        // raised, even though EnergyNormalized drops.
        if (amount <= 0f) return;

        maxStealthEnergy += amount;
        if (fillAddedEnergy)
        {
            CurrentStealthEnergy = Mathf.Min(maxStealthEnergy, CurrentStealthEnergy + amount);
            RaiseEnergyChanged();
        }
    }

    private void HandleInput()
    {
        // While input is locked, presses are dropped rather than queued.
        if (inputLocked || inputReader == null || !inputReader.InvisibilityPressed) return;

        if (IsStealthActive)
        {
            if (toggleMode) StopStealth();
            return;
        }

        TryStartStealth();
    }

    private bool HasEnoughEnergyToStart()
    {
        return EnergyNormalized >= minimumEnergyToStartNormalized;
    }

    private void TickEnergy()
    {
        if (IsStealthActive)
        {
            // When energy reaches zero, StopStealth runs, which also arms the recovery delay.
            CurrentStealthEnergy = Mathf.Max(0f, CurrentStealthEnergy - Time.deltaTime);
            RaiseEnergyChanged();
            if (CurrentStealthEnergy <= 0f) StopStealth();
            return;
        }

        if (Time.time < recoverAvailableTime || CurrentStealthEnergy >= maxStealthEnergy) return;

        // The rate is max divided by full time. With 4 and 6 s that is about 0.67 per second, so
        // refilling the 2.8 needed to start from empty takes 4.2 s after the delay.
        float recoveryPerSecond = maxStealthEnergy / fullRecoveryTime;
        CurrentStealthEnergy = Mathf.Min(maxStealthEnergy, CurrentStealthEnergy + recoveryPerSecond * Time.deltaTime);
        RaiseEnergyChanged();
    }

    private void SetEffectActive(bool active)
    {
        if (stealthEffectObject != null) stealthEffectObject.SetActive(active);

        if (stealthParticleSystem == null) return;
        // Both calls include child systems, and StopEmitting lets live particles finish instead of
        // vanishing.
        if (active) stealthParticleSystem.Play(true);
        else stealthParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    private void PlayLoop()
    {
        if (audioSource == null || stealthLoopSound == null) return;

        audioSource.clip = stealthLoopSound;
        audioSource.loop = true;
        audioSource.Play();
    }

    private void StopLoop()
    {
        // The source is stopped only while the loop clip is still assigned, so a source playing
        // another clip is left alone.
        if (audioSource == null || audioSource.clip != stealthLoopSound) return;

        audioSource.Stop();
        audioSource.loop = false;
        audioSource.clip = null;
    }

    private void PlayRandomOneShot(AudioClip[] clips)
    {
        if (audioSource == null || clips == null || clips.Length == 0) return;

        // The integer Range excludes its upper bound, so every index can be picked, and null
        // entries are skipped.
        AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        if (clip != null) audioSource.PlayOneShot(clip);
    }

    private void RaiseEnergyChanged()
    {
        OnStealthEnergyChanged?.Invoke(CurrentStealthEnergy, maxStealthEnergy);
    }

    private void OnDisable()
    {
        if (playerHealth != null)
            playerHealth.OnDeath -= HandlePlayerDeath;

        // Disabling ends an active stealth so the effects and loop audio do not linger.
        if (IsStealthActive)
            StopStealth();
    }

    private void HandlePlayerDeath()
    {
        StopStealth();
    }
}
