/*
 * Runs the character's harmed and death reactions as a state entered from normal movement.
 * CheckEnterTransition picks a Death kind from one of three sources: a forced harm, an overlapping
 * trigger with an active Harm2D, or a crush while crouched. It stores the result in deathType and
 * currentHarm for PostEnterBehaviour. That method either pulls the character back and takes timer
 * time, or takes a lethal path that stops it, plays the matching animation, raises death events
 * and disables the body. PostUpdateBehaviour flags the end of a non-lethal harm,
 * CheckExitTransition returns to NormalMovement2D, and ExitBehaviour clears the shared fields and
 * blinks the sprite.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.Utilities;
using DV.Utils;
using DG.Tweening;
using DV.Events;

[AddComponentMenu( "Character/States/Harmed 2D" )]
public class Harmed2D : NormalMovement2D
	{
	#region FIELDS

	/// <summary>
	/// The value chosen on entry selects both the PostEnterBehaviour branch and the first
	/// Animations entry whose DeathType matches.
	/// </summary>
	public enum Death { None, Spikes, Hit, Crushed, Fall, Cry, InfiniteFall, Vapor, Ray, Drown, TimeIsUp, Tentacles, Default, Vanish }

	/// <summary>
	/// When true, a detected harm only flashes the sprite, plays the hit sound and raises
	/// onPlayerHarmed, and the enter check still returns false.
	/// </summary>
	public bool visualReactionOnly = false;

	/// <summary>
	/// StateName is played on the animator, DeathEventDelay postpones the death events by that many
	/// seconds, and a positive HideGraphicsDelay hides the "Graphics" child after that delay.
	/// </summary>
	[System.Serializable]
	public struct DeathAnimation
		{
		public Death DeathType;
		public string StateName;
		public float DeathEventDelay;
		public float HideGraphicsDelay;
		}

	/// <summary>
	/// Disabled together through DisableAll on every lethal entry.
	/// </summary>
	public List<Component> disableOnDeath;

	[Space]
	[Header( "Deadly Fall" )]
	public float deadlySpeed = 15f;

	[Header( "On Hit" )]
	public float pullBackSpeed = 5f;
	/// <summary>
	/// Seconds a non-lethal harm keeps this state active; it is also the length of the red-to-white
	/// fade on death.
	/// </summary>
	public float harmedTime = 2f;
	/// <summary>
	/// Window after entering in which further trigger harms are ignored, except InfiniteFall.
	/// ExitBehaviour blinks the sprite for whatever part of it outlasts harmedTime.
	/// </summary>
	public float procetedAterHarmedTime = 2f;
	/// <summary>
	/// Minimum absolute horizontal part of the push, and minimum vertical part when grounded,
	/// applied by getHarmDirection.
	/// </summary>
	[Range( 0f, 1f )]
	public float upwardHarmThreshold = 0.5f;

	[Header( "Player Timer" )]
	public PlayerTimer playerTimer;

	public Harm2D.HarmType TimeDepletedHarm = Harm2D.HarmType.TimeIsUp;
	/// <summary>
	/// Lethal branches clear this so UpdateBehaviour stops running the base movement while the
	/// death plays.
	/// </summary>
	private bool updateBaseMovement = true;

	[Header( "Sounds" )]
	public FMODUnity.EventReference getHitSoundEvent;
	public FMODUnity.EventReference deadSoundEvent;
	public FMODUnity.EventReference deadSoundGlobalEvent;

	[Header( "References" )]
	public Transform graphicsAnchor;
	public Dash2D dashState;
	public PlayerDeadGameEvent onPlayerDead;
	public GameObjectGameEvent onPlayerHarmed;
	public GameObjectGameEvent EnemyDeadEvent;

	/// <summary>
	/// Blocks every harm except InfiniteFall and None, as checked in inInmuneTo.
	/// </summary>
	public bool inmortal;
	public List<Harm2D.HarmType> InmuneTo;
	/// <summary>
	/// Harm types listed here give the non-lethal Death.None pull-back instead of their lethal
	/// mapping.
	/// </summary>
	public List<Harm2D.HarmType> HarmedBy;

	public List<DeathAnimation> Animations;

	// dust for Crusher
	public PiecesSplitterDynamic DeadlyHitSplitter;

	// to avoid dying if I'm transforming
	public bool transformingNow;

	/// <summary>
	/// Set by the enter check and read by PostEnterBehaviour, getHarmName and getHarmDirection;
	/// null for a forced harm.
	/// </summary>
	private Harm2D currentHarm;
	/// <summary>
	/// The matched trigger, kept so the Spikes branch and PostUpdateBehaviour can read its
	/// collider.
	/// </summary>
	private Trigger currentHarmTrigger;
	private Death deathType;

	/// <summary>
	/// Time the pull-back began; PostUpdateBehaviour compares it with harmedTime.
	/// </summary>
	private float harmedStart;
	private bool exitHarmedState;

	private Vector3 spikesOffset;
	/// <summary>
	/// Child object that gets reparented under the spike collider, so the pinned position follows
	/// the spike if it moves.
	/// </summary>
	private Transform spikedPositionReference;

	/// <summary>
	/// True when a pull-back used up the last timer time. OnTimeDepleted then forces no second
	/// harm.
	/// </summary>
	private bool diedAfterHarm;

	[Header( "Visuals" )]
	public SpriteRenderer sprite;
	public bool setDeadLayer;
	[Layer]
	public int deadLayer;
	#endregion

	/// <summary>
	/// Set by OnTimeDepleted or by other code to enter this state on the next check without a
	/// trigger.
	/// </summary>
	[System.NonSerialized]
	public Harm2D.HarmType ForcedHarm = Harm2D.HarmType.None;

	private float lastEnteredTime;

	#region METHODS

	// Awake is called when the script instance is being loaded
	protected override void Awake()
		{
		base.Awake();
		// Created at runtime as a child of this object until a spike death reparents it.
		GameObject go = new GameObject( "SpikedReference" );
		go.transform.parent = transform;

		spikedPositionReference = go.transform;
		}

	protected override void Start()
		{
		base.Start();

		// Without a timer nothing subscribes, so running out of time never forces a harm.
		if( playerTimer != null )
			playerTimer.onTimeDepleted += OnTimeDepleted;
		}

	private void OnTimeDepleted()
		{
		if( !diedAfterHarm )
			ForcedHarm = TimeDepletedHarm;
		}

	// Checks if the harming behaviour is done
	public override void CheckExitTransition()
		{
		// exitHarmedState is only set for Death.None, so every other death keeps the character in
		// this state.
		if( exitHarmedState )
			CharacterStateController.EnqueueTransition<NormalMovement2D>();
		}

	// Is the Harm 2d inside the inmuneTo and harmBy list?    
	Death getDeathType( Harm2D.HarmType harm )
		{
		// if inside the todady bad contact  list
		if( HarmedBy.Contains( harm ) )
			return Death.None;

		// Used for types not in HarmedBy; most map to Vanish. For example, PlayerHit gives Hit and
		// Spikes gives Vanish.
		switch( harm )
			{
			case Harm2D.HarmType.Spikes:
				return Death.Vanish;
			case Harm2D.HarmType.Hit:
			case Harm2D.HarmType.DeadlyHit:
			case Harm2D.HarmType.Electricity:
			case Harm2D.HarmType.EnemyProjectile:
			case Harm2D.HarmType.Swapper:
				return Death.Vanish;
			case Harm2D.HarmType.PlayerHit:
				return Death.Hit;
			case Harm2D.HarmType.Tentacles:
				return Death.Tentacles;
			case Harm2D.HarmType.Drown:
				return Death.Drown;
			case Harm2D.HarmType.InfiniteFall:
				return Death.InfiniteFall;
			case Harm2D.HarmType.Failure:
			case Harm2D.HarmType.Vapor:
			case Harm2D.HarmType.Ray:
				return Death.Vanish;
			case Harm2D.HarmType.TimeIsUp:
				return Death.TimeIsUp;
			default:
				return Death.Vanish;
			}
		}


	private bool inInmuneTo( Harm2D.HarmType harm )
		{
		// InfiniteFall and None bypass both inmortal and InmuneTo.
		if( harm == Harm2D.HarmType.InfiniteFall || harm == Harm2D.HarmType.None )
			return false;

		return inmortal || InmuneTo.Contains( harm );
		}

	private void doVisualReaction()
		{
		// Stops any running colour tween so it cannot override the new red flash.
		sprite.DOKill();
		sprite.color = Color.red;
		sprite.DOColor( Color.white, 0.3f );
		onPlayerHarmed?.Raise( this, gameObject );
		}

	// Checks if the character contacts with a Harm2d type
	public override bool CheckEnterTransition( CharacterState fromState )
		{

		// While transforming, a pending forced harm is dropped rather than postponed.
		if( transformingNow )
			{
			ForcedHarm = Harm2D.HarmType.None;
			currentHarm = null;
			deathType = Death.None;
			return false;
			}

		// if the Harmed state has been forced, we check its type
		if( ForcedHarm != Harm2D.HarmType.None )
			{
			// A forced harm skips the immunity check and the protection window.
			deathType = getDeathType( ForcedHarm );
			// a forced harm has no Harm2D of its own
			currentHarm = null;

			// ForcedHarm is cleared here because PostEnterBehaviour will not run to clear it.
			if( visualReactionOnly )
				{
				ForcedHarm = Harm2D.HarmType.None;
				doVisualReaction();
				getHitSoundEvent.PlayOneShot( CharacterActor );
				return false;
				}

			// hacemos que mande a una muerte, la de por defecto si es que el harm type forzado no es de ninguna de las 
			// que le esperan
			return true;
			}

		// True while still inside the protection window. For example, entering at 10.0 s with a 2
		// s window, a check at 11.5 s gives 1.5 < 2, so non-InfiniteFall harms are skipped.
		bool procetedTimeHasPased = ( Time.time - lastEnteredTime ) < procetedAterHarmedTime;

		// fail safe
		ForcedHarm = Harm2D.HarmType.None;

		// iterate all character triggers (the CharacterActor has a list of triggers it is currently overlapping)
		for( int i = 0; i < CharacterActor.Triggers.Count; i++ )
			{
			currentHarmTrigger = CharacterActor.Triggers[ i ];

			// A trigger counts only if its object has a Harm2D that is currently harming and that
			// this character is not immune to.
			if( currentHarmTrigger.gameObject.TryGetMonoBehaviour<Harm2D>( out currentHarm ) &&
				currentHarm.IsHarming() &&
				!inInmuneTo( currentHarm.harmType )
				)
				{

				if( procetedTimeHasPased && currentHarm.harmType != Harm2D.HarmType.InfiniteFall )
					continue;

				deathType = getDeathType( currentHarm.harmType );

				// Tells the harm source it hit the player, passing the player's 2D collider.
				currentHarm.harmedOther( ( CharacterActor.ColliderComponent as ColliderComponent2D ).collider, Harm2D.HarmedType.Player );

				if( visualReactionOnly )
					{
					// The protection window still starts, so an overlapping harm does not re-flash
					// on every check.
					lastEnteredTime = Time.time;
					doVisualReaction();
					getHitSoundEvent.PlayOneShot( CharacterActor );
					return false;
					}
				return true;
				}
			}


		// A crush counts only when coming from NormalMovement2D while crouched.
		if( isBeingCroushed( CharacterActor ) && fromState is NormalMovement2D && ( fromState as NormalMovement2D ).isCrouched )
			{
			deathType = Death.Crushed;
			return true;
			}


		return false;
		}

	public static bool isBeingCroushed( CharacterActor actor )
		{
		// Head hitting something overhead within 15° of straight up, contact moving down faster
		// than 0.1, body not at default size. For example, HeadAngle 170 gives |170-180| = 10,
		// which passes.
		return actor.IsGrounded && actor.HeadCollision && Mathf.Abs( actor.HeadAngle - 180 ) < 15 && actor.HeadContact.relativeVelocity.y < -0.1f && actor.BodySizeHeightState != BodySizeState.Default;
		}

	// Is called right after the enter transition check returns true and the transition is done
	protected override void PostEnterBehaviour( float dt, CharacterState fromState )
		{
		// The hit sound, harmed event, dash reset and window start run on every entry, lethal or
		// not.
		getHitSoundEvent.PlayOneShot( CharacterActor );
		onPlayerHarmed?.Raise( this, gameObject );

		dashState?.ResetDashes();
		lastEnteredTime = Time.time;

		CharacterActor.IsKinematic = false;

		// Marks a lethal entry, which brings the death sound, the events, the dead layer and the
		// body disabling below.
		bool exitInmediately = false;
		exitHarmedState = false;

		diedAfterHarm = false;
		updateBaseMovement = true;
		
		// ExitBehaviour restores allAllowed.
		movementBlock = MovementBlock.allBlocked;

		switch( deathType )
			{
			case Death.Fall:
				CharacterActor.Velocity = Vector3.zero;
				graphicsAnchor.localRotation = Quaternion.Euler( 0, 0, -CharacterActor.GroundSlopeAngle );
				exitInmediately = true;
				break;

			case Death.InfiniteFall:
				CharacterActor.Velocity = Vector3.zero;
				exitInmediately = true;
				updateBaseMovement = false;
				break;

			case Death.TimeIsUp:
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;
				exitInmediately = true;
				break;

			case Death.Default:
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;
				exitInmediately = true;
				break;

			case Death.Cry:
				exitInmediately = true;
				break;

			case Death.Drown:
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;
				exitInmediately = true;
				break;

			case Death.Vanish:
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;
				exitInmediately = true;
				break;

			case Death.Tentacles:
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;
				exitInmediately = true;
				if( playerTimer != null )
					playerTimer.gameObject.SetActive( false );
				break;

			case Death.Crushed:
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;
				exitInmediately = true;
				break;
			case Death.Hit:

				// Same pull-back as Death.None, but it counts as lethal.
				CharacterActor.Velocity = getHarmDirection() * pullBackSpeed;
				ignoreLookToInput = true;
				CharacterActor.Forward = CharacterActor.Velocity.x > 0 ? -Vector2.right : Vector2.right;
				harmedStart = Time.time;
				// Keeps the actor ungrounded for a few frames so the upward part of the push can
				// lift it.
				CharacterActor.ForceNotGrounded( 5 );
				exitInmediately = true;
				break;

			case Death.Spikes:

				// Kinematic so physics does not push the pinned character off the spike.
				CharacterActor.IsKinematic = true;

				CharacterActor.SetBodySize( CharacterActor.DefaultBodySize );
				CharacterActor.Velocity = Vector3.zero;
				updateBaseMovement = false;

				var angle = currentHarmTrigger.collider2D.transform.rotation.eulerAngles.z;

				// get a worldspace reference to where we want the character to be when it's spiked
				spikedPositionReference.parent = currentHarmTrigger.collider2D.transform;
				// Pins to the point on the spike collider closest to the character's center.
				spikedPositionReference.position = currentHarmTrigger.collider2D.ClosestPoint( CharacterActor.Center );

				// teleport the character there
				CharacterActor.Position = spikedPositionReference.position;
				graphicsAnchor.localRotation = Quaternion.Euler( 0, 0, angle );

				// eulerAngles.z lies in 0–360. From 30 to 150 the character faces right, up to 30
				// or from 150 to 210 it keeps its facing, and otherwise it faces left, so 90 gives
				// right and 330 gives left.
				if( angle >= -30 && angle <= 30 )
					CharacterActor.Forward = CharacterActor.Forward;
				else if( angle >= 30 && angle <= 150 )
					{
					CharacterActor.Forward = Vector3.right;
					}
				else if( angle >= 150 && angle <= 210 )
					{
					CharacterActor.Forward = CharacterActor.Forward;
					}
				else
					{
					CharacterActor.Forward = -Vector3.right;
					}

				ignoreLookToInput = true;
				exitInmediately = true;

				break;

			case Death.None:
				CharacterActor.Velocity = getHarmDirection() * pullBackSpeed;
				ignoreLookToInput = true;
				CharacterActor.Forward = CharacterActor.Velocity.x > 0 ? -Vector2.right : Vector2.right;
				harmedStart = Time.time;
				CharacterActor.ForceNotGrounded( 5 );

				// Damage that uses up the remaining time is lethal unless time is about to be
				// added. For example, with 1.5 s left and Damage 2, the character dies; with 3 s
				// left, it survives with 1 s.
				// A forced harm has no Harm2D, so it takes no time.
				float damage = currentHarm != null ? currentHarm.Damage : 0f;
				bool mustDie = playerTimer != null && playerTimer.TimeLeft <= damage && !playerTimer.aboutToGetTime;
				diedAfterHarm = mustDie;
				// Time is removed even on the dying path.
				if( playerTimer != null )
					playerTimer.RemoveTime( damage );

				if( mustDie )
					{
					exitInmediately = true;
					// Switches to TimeIsUp so that kind's animation and event delay are used.
					deathType = getDeathType( Harm2D.HarmType.TimeIsUp );
					}
				break;
			}

		// animations & events

		float deathDelay = 0;
		// Without a matching entry no animation plays and the death events fire at once.
		for( int i = 0; i < Animations.Count; i++ )
			{
			if( Animations[ i ].DeathType == deathType )
				{
				CharacterStateController.Animator.Play( Animations[ i ].StateName );
				deathDelay = Animations[ i ].DeathEventDelay;
				if( Animations[ i ].HideGraphicsDelay > 0 )
					StartCoroutine( HideGraphicsAfter( Animations[ i ].HideGraphicsDelay ) );
				break;
				}
			}


		sprite.DOKill();
		sprite.color = Color.red;

		if( exitInmediately )
			{
			deadSoundEvent.PlayOneShot( CharacterActor );
			deadSoundGlobalEvent.PlayOneShot( CharacterActor );

			if( onPlayerDead != null )
				{
				if( deathDelay <= 0 )
					onPlayerDead.Raise( this, new PlayerDead() { player = this.CharacterActor, harmEntityName = getHarmName() } );
				else
					onPlayerDead.RaiseDelayed( this, new PlayerDead() { player = this.CharacterActor, harmEntityName = getHarmName() }, deathDelay );
				}

			if( EnemyDeadEvent != null )
				{
				if( deathDelay <= 0 )
					EnemyDeadEvent.Raise( this, CharacterActor.gameObject );
				else
					EnemyDeadEvent.RaiseDelayed( this, CharacterActor.gameObject, deathDelay );
				}

			// On death the red fades to white over harmedTime. For a non-lethal harm it stays red
			// until ExitBehaviour blinks it back.
			sprite.DOColor( Color.white, harmedTime );

			if( setDeadLayer )
				CharacterActor.gameObject.layer = deadLayer;

			// A DeadlyHit with a splitter shatters at the harm's Origin and disables physics at
			// once. Every other lethal case disables the body after 5 s.
			if( DeadlyHitSplitter != null && currentHarm != null && currentHarm.harmType == Harm2D.HarmType.DeadlyHit )
				{
				DeadlyHitSplitter.Split( currentHarm.Origin );

				CharacterActor.GetComponent<Rigidbody2D>().simulated = false;
				CharacterActor.GetComponent<CapsuleColliderComponent2D>().enabled = false;
				}
			else
				{
				StartCoroutine( DisableBodyAfter( 5.0f ) );
				}


			disableOnDeath.DisableAll();
			}

		// The forced harm is taken now; one forced while in this state stays for the next check.
		ForcedHarm = Harm2D.HarmType.None;
		}

	/// <summary>
	/// ForcedHarm is still set when the death events call this, because PostEnterBehaviour clears
	/// it only at the end.
	/// </summary>
	private string getHarmName()
		{
		if( currentHarm != null )
			return currentHarm.gameObject.GetPath();
		else if( ForcedHarm != Harm2D.HarmType.None )
			return ForcedHarm.ToString();
		else
			return "Unknown";
		}

	IEnumerator DisableBodyAfter( float time )
		{
		// A zero or negative time disables the body immediately.
		if( time > 0 )
			yield return new WaitForSeconds( time );

		CharacterActor.Velocity = Vector3.zero;
		CharacterActor.enabled = false;

		CharacterActor.GetComponent<Rigidbody2D>().simulated = false;
		CharacterActor.GetComponent<CapsuleColliderComponent2D>().enabled = false;
		}

	IEnumerator HideGraphicsAfter( float time )
		{
		yield return new WaitForSeconds( time );
		// Looks up the child named "Graphics" under the actor's transform.
		CharacterActor.transform.Find( "Graphics" ).gameObject.SetActive( false );
		}

	/// <summary>
	/// Picks a raw direction, then clamps it. With threshold 0.5, grounded, raw (0.1, -0.99): x
	/// becomes 0.5, which normalizes to (0.45, -0.89). Then y becomes 0.5, giving about (0.67,
	/// 0.74).
	/// </summary>
	Vector2 getHarmDirection()
		{
		Vector3 dir;

		// A forced harm has no source, so it pushes back from the facing.
		if( currentHarm == null )
			dir = -CharacterActor.Forward;
		else if( currentHarm.harmDirectionMode == Harm2D.HarmDirectionMode.Velocity )
			{
			// Speeds of 0.01 or less count as still and fall back to the direction from Origin.
			if( currentHarm.harmingActor != null && currentHarm.harmingActor.Velocity.magnitude > 0.01f )
				dir = currentHarm.harmingActor.Velocity.normalized;
			else if( currentHarm.harmingBody != null && currentHarm.harmingBody.velocity.magnitude > 0.01f )
				dir = currentHarm.harmingBody.velocity.normalized;
			else
				dir = ( CharacterActor.Center - currentHarm.Origin.position ).normalized;
			}
		else if( currentHarm.harmDirectionMode == Harm2D.HarmDirectionMode.Body )
			dir = ( CharacterActor.Center - currentHarm.Origin.position ).normalized;
		else
			dir = ( CharacterActor.Center - currentHarm.Origin.position ).normalized;

		if( Mathf.Abs( dir.x ) < upwardHarmThreshold )
			dir.x = dir.x < 0 ? -upwardHarmThreshold : upwardHarmThreshold;

		dir.Normalize();

		if( CharacterActor.IsGrounded && dir.y < upwardHarmThreshold )
			dir.y = upwardHarmThreshold;

		dir.Normalize();

		// The push is never downward.
		if( dir.y < 0 )
			dir.y = 0;

		dir.Normalize();

		return dir;
		}

	// Is called right before this state is disabled, if this state was enabled 
	public override void ExitBehaviour( float dt, CharacterState toState )
		{
		currentHarm = null;
		CharacterActor.IsKinematic = false;
		deathType = Death.None;
		forceLookTo = null;
		ignoreLookToInput = false;
		movementBlock = MovementBlock.allAllowed;

		graphicsAnchor.localPosition = Vector3.zero;
		graphicsAnchor.localRotation = Quaternion.identity;
		CharacterActor.PlanarVelocity = Vector3.zero;

		float blinkTime = 0.1f;
		// Loops = (window - harmedTime) / 0.1, truncated. For example, 3 s and 2 s give 10 yoyo
		// loops, and the sprite ends forced to white.
		sprite.DOColor( Color.white, blinkTime ).SetLoops( (int)( ( procetedAterHarmedTime - harmedTime ) / blinkTime ), LoopType.Yoyo )
			.OnComplete( () => sprite.color = Color.white );
		}

	public override void UpdateBehaviour( float dt )
		{
		if( updateBaseMovement )
			base.UpdateBehaviour( dt );
		}

	// The character has been updated in its "final" state so your server code shouldn't modify the character however
	// you will still be able to do so on the Update function
	public override void PostUpdateBehaviour( float dt )
		{
		base.PostUpdateBehaviour( dt );

		switch( deathType )
			{
			case Death.None:
				// For example, with harmedStart 5.0 and harmedTime 2, exit is flagged after 7.0.
				exitHarmedState = ( Time.time - harmedStart ) > harmedTime;
				break;
			case Death.Fall:
				// Keeps the graphics tilted to match the stable ground normal.
				graphicsAnchor.localRotation = Quaternion.Euler( 0, 0, Vector3.SignedAngle( CharacterActor.Up, CharacterActor.GroundStableNormal, Vector3.forward ) );
				break;
			case Death.Spikes:
				var angle = currentHarmTrigger.collider2D.transform.rotation.eulerAngles.z;
				graphicsAnchor.localRotation = Quaternion.Euler( 0, 0, angle );
				// Keeps the character moving to the spike reference, which follows the spike.
				CharacterActor.Move( spikedPositionReference.position );
				break;
			}

		}

	// Is good to centralize all your animator calls so you can modified from here afterwards
	public override void UpdateAnimatorParamaters()
		{

		}

	#endregion

	public override int GetHashCode()
		{
		return base.GetHashCode();
		}

	/// <summary>
	/// Equal only when base.Equals holds and both have the same deadSoundEvent.
	/// </summary>
	public override bool Equals( object obj )
		{
		return obj is Harmed2D d &&
			   base.Equals( obj ) &&
			   EqualityComparer<FMODUnity.EventReference>.Default.Equals( deadSoundEvent, d.deadSoundEvent );
		}
	}
