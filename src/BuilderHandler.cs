using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Draws parts with the mouse through the builder of the current type, selects parts by clicking,
/// builds the placed parts and keeps a history of rover states for undo.
/// </summary>
public class BuilderHandler : MonoBehaviour
{
    public enum BuilderType
    {
        Beam,
        Link,
        Spring,
        Hydraulic,
        Rod
    }

    public BuilderType CurrentState;
    public RoverBuilder Builder;
    public MirrorBuilder Mirror;

    private EventSystem _eventSystem;
    private IBuilder _currentBuilder;
    private Vector3 _pressPosition;
    private List<string> _history = new List<string>();

    public bool HasSelections
    {
        get { return HasSelected<BasePart>(); }
    }

    public bool HasRotarySelections
    {
        get { return HasSelected<BaseRotaryPart>(); }
    }

    public bool HasHydraulicSelections
    {
        get { return HasSelected<Hydraulic>(); }
    }

    public bool HasSteeringSelections
    {
        get { return HasSelected<Steering>(); }
    }

    public bool HasBearingSelections
    {
        get { return HasSelected<Bearing>(); }
    }

    /// <summary>
    /// The newest state is the rover as it is now, so undo needs one more before it.
    /// </summary>
    public bool HasHistory
    {
        get { return _history.Count > 1; }
    }

    void Start()
    {
        Builder = FindObjectOfType<RoverBuilder>();
        Mirror = FindObjectOfType<MirrorBuilder>();
        _eventSystem = FindObjectOfType<EventSystem>();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _pressPosition = Input.mousePosition;
            // A press over the UI, such as dragging a part from its button, draws nothing.
            _currentBuilder = _eventSystem.IsPointerOverGameObject() ? null : GetBuilder(CurrentState);
            if (_currentBuilder != null)
            {
                var pos = _currentBuilder.OnStart(Input.mousePosition);
                if (pos != null)
                {
                    Mirror.StartBuilding(pos.Value);
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (_currentBuilder != null)
            {
                var pos = _currentBuilder.OnEnd(Input.mousePosition);
                // NaN tells the mirror that the drag has no usable end.
                Mirror.FinishBuilding(pos ?? new Vector3(float.NaN, float.NaN, float.NaN));
                if (pos != null)
                {
                    SaveAndAddRoverToHistory();
                }
                else if (Input.mousePosition == _pressPosition)
                {
                    Click();
                }
            }
            _currentBuilder = null;
        }
        else if (Input.GetMouseButton(0) && _currentBuilder != null)
        {
            var pos = _currentBuilder.OnHold(Input.mousePosition);
            if (pos != null)
            {
                Mirror.HoldBuilding(pos.Value);
            }
        }

        CheckColoring();
    }

    /// <summary>
    /// A click on a part toggles its selection; a click on nothing unselects all.
    /// </summary>
    private void Click()
    {
        var hitPoint = new Vector3();
        var part = ObjectFinder.GetObject<BasePart>(Input.mousePosition, ref hitPoint);
        if (part != null)
        {
            part.SetSelected(!part.IsSelected);
        }
        else
        {
            UnSelectAll();
        }
    }

    private IBuilder GetBuilder(BuilderType type)
    {
        switch (type)
        {
            case BuilderType.Beam:
                return Builder.BeamBuilder;
            case BuilderType.Link:
                return Builder.LinkBuilder;
            case BuilderType.Spring:
                return Builder.SpringBuilder;
            case BuilderType.Hydraulic:
                return Builder.HydraulicBuilder;
            case BuilderType.Rod:
                return Builder.RodBuilder;
            default:
                return null;
        }
    }

    private bool HasSelected<T>() where T : BasePart
    {
        return FindObjectsOfType<T>().Any(p => p.IsSelected);
    }

    public void UnSelectAll()
    {
        foreach (var part in FindObjectsOfType<BasePart>())
        {
            part.SetSelected(false);
        }
    }

    public void CheckColoring()
    {
        foreach (var part in FindObjectsOfType<BasePart>())
        {
            part.CheckColoring();
        }
    }

    public void RemoveSelected()
    {
        foreach (var part in FindObjectsOfType<BasePart>())
        {
            if (part.IsSelected && !(part is CentralUnit))
            {
                part.OnDeletedByUser();
                Destroy(part.gameObject);
            }
        }
        Builder.CheckJoints();
        SaveAndAddRoverToHistory();
    }

    /// <summary>
    /// Tires and rotors turn to face the other way along their hinge axis; a bearing is built again
    /// with the next beam at its point as the axle.
    /// </summary>
    public void FlipSelectedParts()
    {
        foreach (var part in FindObjectsOfType<BaseRotaryPart>())
        {
            if (part.IsSelected)
            {
                var forward = -part.transform.forward;
                part.transform.forward = forward;
                part.Joint.axis = part.transform.worldToLocalMatrix * forward;
            }
        }
        foreach (var bearing in FindObjectsOfType<Bearing>())
        {
            if (bearing.IsSelected)
            {
                // Gives the fixed joints back first, so the new bearing replaces them again.
                bearing.OnDeletedByUser();
                Builder.BearingBuilder.CreateBearing(bearing.transform.position, bearing.transform.forward, bearing.Orientation + 1);
                Destroy(bearing.gameObject);
            }
        }
        SaveAndAddRoverToHistory();
    }

    public void CreateBearing(Vector3 position, Vector3 forward, int orientation)
    {
        if (Builder.BearingBuilder.CreateBearing(position, forward, orientation) != null)
        {
            SaveAndAddRoverToHistory();
        }
    }

    public void CreateTire(Vector3 position, Vector3 forward, int orientation)
    {
        if (Builder.TireBuilder.CreateTire(position, forward) != null)
        {
            SaveAndAddRoverToHistory();
        }
    }

    public void CreateMotor(Vector3 position, Vector3 forward, int orientation)
    {
        if (Builder.MotorBuilder.CreateMotor(position, forward) != null)
        {
            SaveAndAddRoverToHistory();
        }
    }

    public void CreateSteering(Vector3 position, Vector3 forward, int orientation)
    {
        if (Builder.SteeringBuilder.CreateSteering(position, forward) != null)
        {
            SaveAndAddRoverToHistory();
        }
    }

    public void CreateRotor(Vector3 position, Vector3 forward, int orientation)
    {
        if (Builder.RotorBuilder.CreateRotor(position, forward) != null)
        {
            SaveAndAddRoverToHistory();
        }
    }

    public void ClearHistory()
    {
        _history.Clear();
    }

    public void AddRoverToHistory(string json)
    {
        _history.Add(json);
    }

    /// <summary>
    /// Saves after 0.2 s, as RoverBuilder.CreateNewRover does, so new parts (mirrored ones too)
    /// have their ids from BasePart.CheckId.
    /// </summary>
    public void SaveAndAddRoverToHistory()
    {
        Builder.SaveAsync(GameHandler.Instance.GetRoverId(), 0.2f, AddRoverToHistory);
    }

    public void Undo()
    {
        _history.RemoveAt(_history.Count - 1);
        StartCoroutine(DoUndo(_history[_history.Count - 1]));
    }

    /// <summary>
    /// As GameHandler.LoadRoverAsync: waits one frame so the removed parts are destroyed before the
    /// previous state is loaded.
    /// </summary>
    private IEnumerator DoUndo(string json)
    {
        Builder.RemoveRoversNearBy();
        yield return null;
        Builder.LoadRoverFromString(GameHandler.Instance, json, () =>
        {
            GameHandler.Instance.SetCurrentRover();
            Builder.SaveAsync(GameHandler.Instance.GetRoverId());
        });
    }
}
