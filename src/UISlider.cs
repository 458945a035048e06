/*
 * Wraps a Unity Slider with int and float setters and getters for its range and value. The int
 * getters floor the stored float, so they can differ from the float getters.
 */
using UnityEngine.UI;
using UnityEngine;

public class UISlider : UIControl {

    public Slider m_slider;
	
	public void SetMinValue(int value) {
        m_slider.minValue = value;
	}

    public void SetMinValue(float value) {
        m_slider.minValue = value;
    }

    public void SetMaxValue(int value) {
        m_slider.maxValue = value;
    }

    public void SetMaxValue(float value) {
        m_slider.maxValue = value;
    }

    public void SetCurrentValue(int value) {
        // Slider clamps a new value to its current range and rounds it when wholeNumbers is on, so
        // set the range before the value.
        m_slider.value = value;
    }

    public void SetCurrentValue(float value) {
        m_slider.value = value;
    }

	public int GetMinValue() {
        // FloorToInt rounds down, so 2.9 gives 2 and -0.5 gives -1.
        return Mathf.FloorToInt(m_slider.minValue);
	}

    public float GetMinValueFloat() {
        return m_slider.minValue;
    }

	public int GetMaxValue() {
        return Mathf.FloorToInt(m_slider.maxValue);
	}

    public float GetMaxValueFloat() {
        return m_slider.maxValue;
    }

	public int GetCurrentValue() {
        return Mathf.FloorToInt(m_slider.value);
	}

    public float GetCurrentValueFloat() {
        return m_slider.value;
    }

	public void SetEnabled( bool enabled ) { 
        m_slider.interactable = enabled;
	}

	public bool IsEnabled() { 
        return m_slider.interactable;
	}
}
