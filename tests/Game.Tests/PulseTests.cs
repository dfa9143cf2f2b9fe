/*
 * Runs pulse components in a scene built from text and checks what the pulse chain did. Each test
 * resets the engine and builds the scene. It then presses the pointer through Tap and advances
 * frames with Engine.Step. In Chain, a start pulse and a tap pulse both go through a delayed relay
 * into a counter that fires its targets on the second pulse.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class PulseTests
{
	const string Chain = @"
Cam : Camera
Cam.GameObject.tag = MainCamera
Cam.Transform.localPosition = 0 0 -10
Ad : PulseOnStart
Ad.PulseOnStart.pulseTargets.targets = @Ad/Relay
Ad/Button : BoxCollider, PulseOnTap
Ad/Button.PulseOnTap.pulseTargets.targets = @Ad/Relay
Ad/Relay : RelayPulse
Ad/Relay.RelayPulse.delaySeconds = 1
Ad/Relay.RelayPulse.pulseTargets.targets = @Ad/Nth
Ad/Nth : PulseOnNthIncomingPulse
Ad/Nth.PulseOnNthIncomingPulse.countUntil = 2
Ad/Nth.PulseOnNthIncomingPulse.pulseTargets.targets = @Ad/Panel null @Ad/Muted @Ad/Doomed @Ad/Anim @Ad/Flag @Ad/Spawner
Ad/Panel : ActivateOnPulse
Ad/Panel.GameObject.active = false
Ad/Muted : ActivateOnPulse
Ad/Muted.GameObject.active = false
Ad/Muted.ActivateOnPulse.enabled = false
Ad/Doomed : DestroyOnPulse
Ad/Anim : Animator, SetAnimatorParameterOnPulse
Ad/Anim.SetAnimatorParameterOnPulse.parameterName = Open
Ad/Flag : Animator, SetAnimatorParameterOnPulse
Ad/Flag.SetAnimatorParameterOnPulse.parameterType = Bool
Ad/Flag.SetAnimatorParameterOnPulse.parameterName = Shown
Ad/Flag.SetAnimatorParameterOnPulse.value = True
Ad/Spawner : InstatiateOnPulse
Ad/Spawner.InstatiateOnPulse.thingToInstantiate = @Template
Ad/Spawner.InstatiateOnPulse.targetLocation = @Ad/Spot
Ad/Spot.Transform.localPosition = 5 0 0
Template/Part : BoxCollider
Template.GameObject.active = false
";

	/// <summary>
	/// One frame runs after the press and one after the release, so the two land in separate
	/// frames.
	/// </summary>
	static void Tap(float x, float y)
	{
		Engine.PointerDown(new Vector2(x, y));
		Engine.Frame();
		Engine.PointerUp();
		Engine.Frame();
	}

	[Fact]
	public void StartAndTapPulsesRelayOnScaledTimeAndFireTargetsOnlyOnSecondPulse()
	{
		Engine.Reset();
		Engine.BuildFromText(Chain);
		// A time scale of 0.5 doubles the real time the relay's one-second delay takes. The first
		// 50 frames let PulseOnStart send its pulse into the relay.
		Time.timeScale = 0.5f;
		Engine.Step(50);
		Assert.Empty(Engine.MissingTypes);
		// This tap misses the button at the origin, so only the start pulse reaches the counter.
		Tap(50, 50);
		Engine.Step(30);
		// The lookup goes through the parent's Transform because GameObject.Find skips inactive
		// objects.
		Assert.False(GameObject.Find("Ad").transform.Find("Panel").gameObject.activeSelf);

		// A centre tap hits Ad/Button, which sends the second pulse.
		Tap(640, 360);
		// After 55 frames the delayed pulse has not arrived, so Doomed still exists. Ten more
		// frames carry it past the delay.
		Engine.Step(55);
		Assert.NotNull(GameObject.Find("Ad/Doomed"));
		Engine.Step(10);
		Assert.True(GameObject.Find("Ad/Panel").activeSelf);
		Assert.False(GameObject.Find("Ad").transform.Find("Muted").gameObject.activeSelf);
		Assert.Null(GameObject.Find("Ad/Doomed"));
		Assert.True(GameObject.Find("Ad/Flag").GetComponent<Animator>().GetBool("Shown"));
		Assert.True(GameObject.Find("Ad/Anim").GetComponent<Animator>().GetBool("Open"));
		// The copy takes targetLocation's position and keeps Template's child Part.
		GameObject copy = GameObject.Find("Template(Clone)");
		Assert.Equal(new Vector3(5, 0, 0), copy.transform.position);
		Assert.NotNull(copy.GetComponent("DestroyOnCloseInterstitial"));
		Assert.NotNull(copy.transform.Find("Part").GetComponent<BoxCollider>());

		// A third pulse must not spawn again, so exactly one clone remains.
		Tap(640, 360);
		Engine.Step(70);
		Assert.Single(Engine.AllObjects, g => g.name == "Template(Clone)");
	}

	[Fact]
	public void TapOnlyCountsWhenTheNearestHitIsTheTappedCollider()
	{
		Engine.Reset();
		// Blocker at z = -5 lies between the camera at -10 and the button at 0. It is the nearest
		// hit of a centre tap.
		Engine.BuildFromText(Chain + "Blocker : BoxCollider\nBlocker.Transform.localPosition = 0 0 -5\n");
		Engine.Step(40);
		Tap(640, 360);
		Engine.Step(40);
		Assert.False(GameObject.Find("Ad").transform.Find("Panel").gameObject.activeSelf);

		Object.Destroy(GameObject.Find("Blocker"));
		// Destroy takes effect at the end of the frame, so a frame runs before the next tap.
		Engine.Frame();
		Tap(640, 360);
		Engine.Step(40);
		Assert.True(GameObject.Find("Ad/Panel").activeSelf);
	}

	[Fact]
	public void AFloatParameterWrittenWithADotIsSetAsWrittenOnACommaDecimalPhone()
	{
		System.Globalization.CultureInfo saved = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE writes one half as "0,5". The dot-written "0.5" must still give 0.5.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			Engine.Reset();
			Engine.BuildFromText("Ad : PulseOnStart\nAd.PulseOnStart.pulseTargets.targets = @Ad/Speed\nAd/Speed : Animator, SetAnimatorParameterOnPulse\n"
				+ "Ad/Speed.SetAnimatorParameterOnPulse.parameterType = Float\nAd/Speed.SetAnimatorParameterOnPulse.parameterName = Speed\n"
				+ "Ad/Speed.SetAnimatorParameterOnPulse.value = 0.5\n");
			Engine.Step(5);
			Assert.Equal(0.5f, GameObject.Find("Ad/Speed").GetComponent<Animator>().GetFloat("Speed"));
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = saved;
		}
	}
}
