/*
 * Marks a trigger strip that, when something crosses it, switches the active virtual camera, fires
 * a UnityEvent and requests music and ambience changes. SetParameters configures the
 * TriggerDetector's crossing flags and sizes the BoxCollider2D from direction, size and width. It
 * runs both at Awake and on each inspector edit. The enter and exit handlers are hooked to the
 * detector only while the component is enabled, and behaviour can suppress either side.
 */
using Cinemachine;
using FMODUnity;
using UnityEngine.Events;
using UnityEngine;

public class CameraTransition : MonoBehaviour
{
    public enum Direction
    {
        Horizontal = 0,
        Verical =1
    }

    public enum TransitionBehaviour
    {
        EnterAndExit = 0,
        EnterOnly = 1,
        ExitOnly =2,
        None =3
    }

    public VirtualCameraHandler onEnter;
    [CinemachineBlendDefinitionProperty] public CinemachineBlendDefinition toEnter= VirtualCameraHandler.defaultBlend;
    public UnityEngine.Events.UnityEvent onEnterEvent;

    public FMODEvent enterMusicEvent;
    public FMODEvent enterAmbientEvent;

    [ Space]
    public VirtualCameraHandler onExit;
    [CinemachineBlendDefinitionProperty] public CinemachineBlendDefinition toExit = VirtualCameraHandler.defaultBlend;
    public UnityEngine.Events.UnityEvent onExitEvent;


    public FMODEvent exitMusicEvent;
    public FMODEvent exitAmbientEvent;

    [Space,Header("Parameters")]
    public TransitionBehaviour behaviour;
    public Direction direction;
    public float size = 15;
    public float width = 0.5f;
    public TriggerDetector detector;

    [Header("References")]
    public FMODGameEvent AmbientOrderEvent;
    public FMODGameEvent MusicOrderEvent;

    void Awake()
    {
        SetParameters();
    }

    private void OnValidate()
    {
        SetParameters();
    }

    /// <summary>
    /// Requires detector to be assigned and a BoxCollider2D on the same object, since both are used
    /// without checks, including from OnValidate in the editor.
    /// </summary>
    private void SetParameters()
    {
        detector.TriggerOnEnter = true;
        detector.TriggerOnExit = true;

        // Horizontal turns on the forward and backward crossing flags, and Verical turns on the
        // downward and upward ones, so exactly one pair is on.
        detector.triggerEnterForward = direction == Direction.Horizontal ? true : false;
        detector.triggerExitBackward = direction == Direction.Horizontal ? true : false;
        detector.triggerEnterDownward = direction == Direction.Verical ? true : false;
        detector.triggerExitUpward = direction == Direction.Verical ? true : false;

        // The strip is thin across the crossing axis: with the defaults, Horizontal gives 0.5 by
        // 15 and Verical gives 15 by 0.5.
        var size = direction == Direction.Horizontal ? new Vector2(width, this.size) : new Vector2(this.size, width);

        this.GetComponent<BoxCollider2D>().size = size;
    }

    private void OnEnable()
    {
        detector.OnEnterAction += OnEnter;
        detector.OnExitAction += OnExit;
    }

    private void OnDisable()
    {
        detector.OnEnterAction -= OnEnter;
        detector.OnExitAction -= OnExit;
    }

    void OnEnter(Collider2D other)
    {
        if(behaviour == TransitionBehaviour.None || behaviour==TransitionBehaviour.ExitOnly)
            return;

        // With no target camera set, entering leaves the current camera instead, still using the
        // toEnter blend.
        if (onEnter == null)
        {
            VirtualCameraHandler.ExitCurrentCameraWithBlend(toEnter);
        }
        else
        {
            onEnter.EnterWithBlend(toEnter);
        }

        onEnterEvent.Invoke();
        // The enter FMOD events are sent game wide through both order events, and an unassigned
        // order event is skipped.
        MusicOrderEvent?.Raise(this, DV.Events.EventScope.GameWide, enterMusicEvent);
        AmbientOrderEvent?.Raise(this, DV.Events.EventScope.GameWide, enterAmbientEvent);
    }

    void OnExit(Collider2D other)
    {
        if (behaviour == TransitionBehaviour.None || behaviour == TransitionBehaviour.EnterOnly)
            return;

        // Mirrors OnEnter with the exit camera, blend and sounds.
        if (onExit == null)
        {
            VirtualCameraHandler.ExitCurrentCameraWithBlend(toExit);
        }
        else
        {
            onExit.EnterWithBlend(toExit);
        }
        onExitEvent.Invoke();

        MusicOrderEvent?.Raise(this, DV.Events.EventScope.GameWide, exitMusicEvent);
        AmbientOrderEvent?.Raise(this, DV.Events.EventScope.GameWide, exitAmbientEvent);
    }
}
