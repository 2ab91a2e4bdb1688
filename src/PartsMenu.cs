/*
 * Drives a menu for setting up the selected vehicle parts, with one panel each for rotary parts,
 * hydraulics and steering, and shows a panel only when the selection holds that kind of part.
 * CheckUI reads the selection through GameHandler. It labels each button with the key the parts
 * share, or "-" when they differ, sets each slider to the shared value and stacks the visible
 * panels. Rebinding a key takes two calls: an action method such as ExtendHydraulics stores the
 * target parts and the action, and SelectKey arms a button. Update then binds the next key pressed
 * to every stored part, while the slider callbacks write their values straight to the selected
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PartsMenu : MonoBehaviour
{
    /// <summary>
    /// Parts waiting for a new key, set by the action methods; Update sets it back to null once a
    /// key is assigned.
    /// </summary>
    List<BasePart> selectedParts = null;
    /// <summary>
    /// Button whose label is cleared while a key is awaited; Update only captures a key while this
    /// and selectedParts are both non-null.
    /// </summary>
    Button _currentBtn;

    /// <summary>
    /// Key shown on the armed button before it was cleared; OnBack and SelectKey put it back.
    /// </summary>
    KeyCode? _previousKeyCode;
    /// <summary>
    /// Action id that the captured key is bound to on every part in selectedParts.
    /// </summary>
    int _currentAction;

    public Image HydraulicsPanel;
    public Image TiresPanel;
    public Image SteeringPanel;
    public Canvas PartsCanvas;
    public Button TireUpBtn;
    public Button TireDownBtn;

    public Button HydraulicUpBtn;
    public Button HydraulicDownBtn;

    public Button SteerRightBtn;
    public Button SteerLeftBtn;

    public Text HydraulicSliderTitle;
    public Text RotatyVelocitySliderTitle;
    public Slider HydraulicSlider;
    public Slider RotatyVelocitySlider;

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Cancels a pending capture by restoring the old label; clearing _currentBtn on its own stops
    /// Update from rebinding.
    /// </summary>
    public void OnBack()
    {
        if (_currentBtn != null)
        {
            SetTextToBtn(_currentBtn, GetKeyStr(_previousKeyCode));
        }
        _currentBtn = null;
    }

    /// <summary>
    /// Cached by CheckUI and read by SetPanelYPositions, so the layout follows the last CheckUI
    /// call.
    /// </summary>
    bool rotaryActive;
    bool steeringActive;
    bool hydraulicsActive;

    /// <summary>
    /// Rebuilds all three panels from the current selection; hidden panels get empty labels rather
    /// than "-".
    /// </summary>
    public void CheckUI()
    {
        var rotaries = GameHandler.Instance.GetSelectedParts<BaseRotaryPart>();
        var hydraulics = GameHandler.Instance.GetSelectedParts<Hydraulic>();
        var steerings = GameHandler.Instance.GetSelectedParts<Steering>();

        // These counts also guard the helpers below, which read element 0 and would throw on an
        // empty list.
        rotaryActive = rotaries.Count > 0;
        hydraulicsActive = hydraulics.Count > 0;
        steeringActive = steerings.Count > 0;

        SetPanelEnabled(HydraulicsPanel, hydraulicsActive);
        SetPanelEnabled(TiresPanel, rotaryActive);
        SetPanelEnabled(SteeringPanel, steeringActive);

        if (rotaryActive)
        {
            var uKeyCode = GetKeyCodeFromParts(rotaries, BaseRotaryPart.ForwardAction);
            SetTextToBtn(TireUpBtn, GetKeyStr(uKeyCode));

            var dKeyCode = GetKeyCodeFromParts(rotaries, BaseRotaryPart.BackwardAction);
            SetTextToBtn(TireDownBtn, GetKeyStr(dKeyCode));

            // A null value means the speeds differ: the title then shows "-" and the slider keeps
            // its old value.
            var initVelocity = GetInitializeVelocityFromRotaries(rotaries.Cast<BaseRotaryPart>());
            RotatyVelocitySliderTitle.text = string.Format("max velocity ({0} rpm):", initVelocity.HasValue ? string.Format("{0:0}", initVelocity.Value) : "-");
            if (initVelocity.HasValue)
            {
                RotatyVelocitySlider.value = initVelocity.Value;                
            }
        }
        else
        {
            SetTextToBtn(TireUpBtn, "");
            SetTextToBtn(TireDownBtn, "");
        }

        if (steeringActive)
        {
            var leftKeyCode = GetKeyCodeFromParts(steerings, Steering.LeftAction);
            SetTextToBtn(SteerLeftBtn, GetKeyStr(leftKeyCode));

            var rightKeyCode = GetKeyCodeFromParts(steerings, Steering.RightAction);
            SetTextToBtn(SteerRightBtn, GetKeyStr(rightKeyCode));
        }
        else
        {
            SetTextToBtn(SteerLeftBtn, "");
            SetTextToBtn(SteerRightBtn, "");
        }

        if (hydraulicsActive)
        {
            var uKeyCode = GetKeyCodeFromParts(hydraulics, Hydraulic.ExtendAction);
            SetTextToBtn(HydraulicUpBtn, GetKeyStr(uKeyCode));

            var dKeyCode = GetKeyCodeFromParts(hydraulics, Hydraulic.ShortenAction);
            SetTextToBtn(HydraulicDownBtn, GetKeyStr(dKeyCode));

            var initLength = GetInitializeLengthFromHydraulics(hydraulics.Cast<Hydraulic>());
            // The length is stored as a fraction, so 0.456 shows as "45.6".
            HydraulicSliderTitle.text = string.Format("Initialize length ({0}%):", initLength.HasValue ? string.Format("{0:0.#}", initLength.Value*100) : "-");
            if (initLength.HasValue)
            {
                HydraulicSlider.value = initLength.Value;
            }
        }
        else
        {
            SetTextToBtn(HydraulicUpBtn, "");
            SetTextToBtn(HydraulicDownBtn, "");
        }

        SetPanelYPositions();
    }

    /// <summary>
    /// Returns the InitializeLength all hydraulics share, or null if any differ; for example 0.5
    /// and 0.5 give 0.5, while 0.5 and 0.7 give null. The list must not be empty.
    /// </summary>
    private float? GetInitializeLengthFromHydraulics(IEnumerable<Hydraulic> hydraulics)
    {
        float? value = hydraulics.ElementAt(0).InitializeLength;
        foreach (var hydraulic in hydraulics)
        {
            if (hydraulic.InitializeLength != value)
            {
                return null;
            }
        }
        return value;
    }

    /// <summary>
    /// Same rule for Speed: returns the common value, or null as soon as one rotary differs.
    /// </summary>
    private float? GetInitializeVelocityFromRotaries(IEnumerable<BaseRotaryPart> rotaries)
    {
        float? value = rotaries.ElementAt(0).Speed;
        foreach (var rotary in rotaries)
        {
            if (rotary.Speed != value)
            {
                return null;
            }
        }
        return value;
    }

    /// <summary>
    /// Returns the key all parts bind to the action, or null if they disagree; parts[0] must exist.
    /// </summary>
    KeyCode? GetKeyCodeFromParts(List<BasePart> parts, int action)
    {
        KeyCode? keyCode = parts[0].GetActionKey(action);
        foreach (var part in parts)
        {
            if (part.GetActionKey(action) != keyCode)
            {
                return null;
            }
        }

        return keyCode;
    }

    /// <summary>
    /// Expects the button to have a child named "Text" with a Text component.
    /// </summary>
    void SetTextToBtn(Button btn, string text)
    {
        var textComp = btn.transform.Find("Text").GetComponent<Text>();
        textComp.text = text;
    }

    void SetPanelEnabled(Image panel, bool value)
    {
        panel.gameObject.SetActive(value);
    }

    /// <summary>
    /// Stacks the visible panels from the top in the order tires, hydraulics, steering, centred in
    /// the canvas reference height. With a canvas of 600 and panels of 100 and 200, the total is
    /// 300 and y starts at -150. The first panel gets y -200 and the second -350.
    /// </summary>
    void SetPanelYPositions()
    {
        var canvasHeight = PartsCanvas.GetComponent<CanvasScaler>().referenceResolution.y;
        float totalHeight = 0;

        var panels = new List<Image>();

        if (rotaryActive)
        {
            panels.Add(TiresPanel);
            totalHeight += TiresPanel.GetComponent<RectTransform>().rect.height;
        }

        if (hydraulicsActive)
        {
            panels.Add(HydraulicsPanel);
            totalHeight += HydraulicsPanel.GetComponent<RectTransform>().rect.height;
        }

        if (steeringActive)
        {
            panels.Add(SteeringPanel);
            totalHeight += SteeringPanel.GetComponent<RectTransform>().rect.height;
        }

        // Max clamps the offset to 0, so a stack taller than the canvas starts at the top edge.
        float y = -Mathf.Max(0, (canvasHeight - totalHeight) / 2);
        for (var i = 0; i < panels.Count; i++)
        {
            var height = panels[i].GetComponent<RectTransform>().rect.height/2;
            y -= height;
            panels[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, y);
            y -= height;
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Polls every frame; the first key pressed while a button is armed is shown on it and
        // bound to all stored parts.
        var pressedKey = GetActiveKey();
        if (pressedKey != null && _currentBtn != null && selectedParts != null)
        {
            SetTextToBtn(_currentBtn, GetKeyStr(pressedKey.Value));

            _currentBtn = null;
            foreach (var part in selectedParts)
            {
                part.SetKey(_currentAction, pressedKey.Value);
            }
            selectedParts = null;
        }
    }

    string GetKeyStr(KeyCode? code)
    {
        if (code != null)
        {
            var str = code.ToString();
            // The enum name goes through Utils.CamelCaseToSpaces, and each space becomes a line
            // break so the words stack on the button.
            return Utils.CamelCaseToSpaces(str).Replace(" ", Environment.NewLine);
        }
        return "-";
    }

    /// <summary>
    /// Returns the first KeyCode pressed this frame, in enum order. Escape, Return and KeypadEnter
    /// are skipped, so they can never become bindings.
    /// </summary>
    KeyCode? GetActiveKey()
    {
        foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(code) && code != KeyCode.Escape && code != KeyCode.Return && code != KeyCode.KeypadEnter)
            {
                return code;
            }
        }
        return null;
    }

    /// <summary>
    /// Only stores the target parts and the action; the button must also call SelectKey to arm the
    /// capture.
    /// </summary>
    public void ExtendHydraulics()
    {
        selectedParts = GameHandler.Instance.GetSelectedParts<Hydraulic>();
        _currentAction = Hydraulic.ExtendAction;
    }
    public void ShortenHydraulics()
    {
        selectedParts = GameHandler.Instance.GetSelectedParts<Hydraulic>();
        _currentAction = Hydraulic.ShortenAction;
    }

    /// <summary>
    /// Slider callback: sets the length on every selected hydraulic, calls InitDist with the
    /// current distance between its ends and updates the title directly.
    /// </summary>
    public void HydraulicInitializeLengthChanged(float value)
    {
        var hydraulics = GameHandler.Instance.GetSelectedParts<Hydraulic>();

        foreach (Hydraulic item in hydraulics)
        {
            item.InitializeLength = value;
            item.InitDist((item.EndPos - item.StartPos).magnitude);
        }

        HydraulicSliderTitle.text = string.Format("Initialize length ({0}%):", string.Format("{0:0.#}", value*100));
    }

    /// <summary>
    /// Slider callback: the speed goes to every selected rotary part, and the title rounds it to
    /// whole rpm.
    /// </summary>
    public void RotaryVelocityChanged(float value)
    {
        var rotaries = GameHandler.Instance.GetSelectedParts<BaseRotaryPart>();

        foreach (BaseRotaryPart item in rotaries)
        {
            item.Speed = value;            
        }

        RotatyVelocitySliderTitle.text = string.Format("max velocity ({0} rpm):", string.Format("{0:0}", value));
    }

    public void ForwardTire()
    {
        selectedParts = GameHandler.Instance.GetSelectedParts<BaseRotaryPart>();
        _currentAction = BaseRotaryPart.ForwardAction;
    }

    public void BackwardTire()
    {
        selectedParts = GameHandler.Instance.GetSelectedParts<BaseRotaryPart>();
        _currentAction = BaseRotaryPart.BackwardAction;
    }

    public void SteerLeft()
    {
        selectedParts = GameHandler.Instance.GetSelectedParts<Steering>();
        _currentAction = Steering.LeftAction;

    }

    public void SteerRight()
    {
        selectedParts = GameHandler.Instance.GetSelectedParts<Steering>();
        _currentAction = Steering.RightAction;
    }

    /// <summary>
    /// If another button was armed, its old label is restored before the new one is armed.
    /// </summary>
    public void SelectKey(Button btn)
    {
        if (_currentBtn != null)
        {
            SetTextToBtn(_currentBtn, GetKeyStr(_previousKeyCode));

        }

        StartCoroutine(DoSelectKey(btn));
    }

    System.Collections.IEnumerator DoSelectKey(Button btn)
    {
        // The one-frame wait means the action method may run before or after SelectKey within the
        // same click.
        yield return null;

        // With no parts stored, nothing is armed and the button keeps its label.
        if (selectedParts != null && selectedParts.Count > 0)
        {
            _currentBtn = btn;

            SetTextToBtn(btn, ""); //Clear

            // Remembered so OnBack can restore the key shown before, "-" when the parts disagree.
            _previousKeyCode = GetKeyCodeFromParts(selectedParts, _currentAction);
        }
    }
}
