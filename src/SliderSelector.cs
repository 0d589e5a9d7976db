/*
 * Drives a UI Slider in whole steps from the Rewired "UIHorizontal" axis while the object is
 * selected, and shows left and right arrows that dim at either end. Setup maps a 0–1 fraction onto
 * the slider and registers a callback. Update turns each push of the stick into one step through
 * updateCurrentValue, which refreshes the arrows and reports any change. Selection events and
 * locale changes also call updateCurrentValue(0), which redraws the arrows without moving the
 * value.
 */
using FMODUnity;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DV.Utils;

public class SliderSelector : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public Slider slider;
	public Image arrowRight;
	public Image arrowLeft;
	public Color arrowColor;

	public System.Action<SliderSelector, float> OnValueChange;

	private bool selected;
	/// <summary>
	/// This flag is set on enable, on select and after each step, so one push gives only one step.
	/// It clears only once the axis comes back within 0.3 of centre.
	/// </summary>
	private bool waitingForAxisReset;

	private Player player;

	private void OnEnable()
	{
		selected = false;
		arrowRight.color = arrowColor.withAlpha(0);
		arrowLeft.color = arrowColor.withAlpha(0);
		waitingForAxisReset = true;

		UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
	}

	public void Setup(float value, System.Action<SliderSelector, float> OnValueChangeMethod, Player player)
	{
		// Example: with min 0 and max 10, a value of 0.5 gives 5.
		slider.value = slider.minValue + ((slider.maxValue - slider.minValue) * value);
		// Removing the method before adding it keeps repeated Setup calls with the same method
		// from registering it twice.
		OnValueChange -= OnValueChangeMethod;
		OnValueChange += OnValueChangeMethod;

		this.player = player;

		// The value was already set above, so this call only redraws the arrows and fires no
		// callback.
		updateCurrentValue(0);
	}

	public void Update()
	{
		if (!selected || player == null)
			return;

		float xAxis = player.GetAxis("UIHorizontal");

		if (waitingForAxisReset && Mathf.Abs(xAxis) < 0.3f)
			waitingForAxisReset = false;

		if (!waitingForAxisReset && xAxis > 0.3f)
		{
			waitingForAxisReset = true;
			updateCurrentValue(1);
			return;
		}

		if (!waitingForAxisReset && xAxis < -0.3f)
		{
			waitingForAxisReset = true;
			updateCurrentValue(-1);
		}
	}

	private void OnLocaleChanged(UnityEngine.Localization.Locale obj)
	{
		updateCurrentValue(0);
	}

	private void OnDisable()
	{
		UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
	}

	/// <summary>
	/// increments or decrements the current value.
	/// </summary>
	/// <param name="action">0, 1 or -1. Zero doesn't modify the current value.</param>
	void updateCurrentValue(int action)
	{
		float currentValue = slider.value;
		switch (action)
		{
			case 1:
				if (slider.value > slider.maxValue) slider.value = slider.maxValue;
				// Slider clamps its value to maxValue, so at the top this step leaves the value
				// unchanged and no callback fires.
				slider.value++;
				break;
			case -1:
				if (slider.value < slider.minValue) slider.value = slider.minValue;
				slider.value--;
				break;
		}

		if (selected)
		{
			// Each arrow dims to 0.2 alpha when the value sits at the end that arrow points to.
			arrowRight.color = arrowColor.withAlpha(slider.value == slider.maxValue ? 0.2f : 1);
			arrowLeft.color = arrowColor.withAlpha(slider.value == slider.minValue ? 0.2f : 1);
		}
		else
		{
			arrowRight.color = arrowColor.withAlpha(0);
			arrowLeft.color = arrowColor.withAlpha(0);
		}

		if (slider.value != currentValue)
			OnValueChange?.Invoke(this, slider.value / slider.maxValue);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		selected = false;
		arrowRight.color = arrowColor.withAlpha(0);
		arrowLeft.color = arrowColor.withAlpha(0);
		waitingForAxisReset = true;
	}

	public void OnSelect(BaseEventData eventData)
	{
		selected = true;
		arrowRight.color = arrowColor.withAlpha(1);
		arrowLeft.color = arrowColor.withAlpha(1);
		waitingForAxisReset = true;
		updateCurrentValue(0);
	}
}
