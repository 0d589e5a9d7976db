/*
 * When this UI element gains selection, it passes its ButtonInfo to a ControlMapper's
 * OnButtonActivated, so selecting the element acts like activating that button.
 */
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.EventSystems;

public class ControlMapperAutoselect : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	bool isSelected;
	public ButtonInfo info;
	public ControlMapper mapper;

	void OnEnable()
	{
		isSelected = false;
	}

	void OnDisable()
	{
		isSelected = false;
	}

	public void OnDeselect(BaseEventData eventData)
	{
		isSelected = false;
	}

	public void OnSelect(BaseEventData eventData)
	{
		isSelected = true;
		if (mapper == null)
			mapper = GetComponentInParent<ControlMapper>(true);
		mapper.OnButtonActivated(info);
	}

	void Start()
	{
	}
}
