using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Building a rover in the sandbox with the mouse. The build camera looks along +z, so the building
/// plane stands upright at the front face of the central unit (z = -0.5); W(x, y) is a point on it.
/// </summary>
public class BuildingTests : GameTest
{
    MenuHandler menu;

    static Vector3 W(float x, float y) { return new Vector3(x, y, -0.5f); }

    void Sandbox()
    {
        OpenSandbox();
        menu = Find<MenuHandler>();
    }

    /// <summary>Picks the build mode as the mode selector does and drags from a to b.</summary>
    void Draw(int mode, Vector3 a, Vector3 b)
    {
        menu.BuildModeChanged(mode);
        Drag(a, b);
    }

    /// <summary>Presses a part's button, drags its ghost to a point, turns the wheel and releases.</summary>
    void Place(Action add, Vector3 at, int turns = 0)
    {
        var events = Find<EventSystem>();
        events.PointerOverGameObject = true;
        Input.SetMouseButton(0, true);
        add();
        Engine.Step();
        events.PointerOverGameObject = false;
        MouseAt(at);
        Engine.Step(2);
        for (int i = 0; i < turns; i++)
        {
            Input.mouseScrollDelta = new Vector2(0, 1);
            Engine.Step();
        }
        Input.SetMouseButton(0, false);
        Engine.Step(15);
    }

    static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

    static T Part<T>(Vector3 start) where T : GridPart { return All<T>().Single(p => p.StartPos == start); }

    /// <summary>Vector3 == is approximate, Equals is not.</summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

    static bool Joined<T>(Component a, Component b) where T : Joint
    {
        return a.GetComponents<T>().Any(j => j.connectedBody == b.GetComponent<Rigidbody>());
    }

    [Fact]
    public void GridPartsByMouseDrag()
    {
        Sandbox();
        var cu = GameHandler.Instance.CurrentRover;
        Draw(0, W(0.25f, 0), W(1.5f, 0));
        var b1 = Part<Beam>(W(0.25f, 0));
        Near(W(1.5f, 0), b1.EndPos);
        Assert.True(Joined<FixedJoint>(cu, b1));

        Draw(0, W(1, -0.5f), W(1, 0.5f));
        Assert.True(Joined<FixedJoint>(Part<Beam>(W(1, -0.5f)), b1));

        Draw(4, W(1.25f, -0.5f), W(1.25f, 0.5f));
        Assert.True(Joined<FixedJoint>(Part<Rod>(W(1.25f, -0.5f)), b1));

        Draw(1, W(1, 0.5f), W(0.5f, 1));
        Assert.True(Joined<ConfigurableJoint>(Part<Link>(W(1, 0.5f)), Part<Beam>(W(1, -0.5f))));
        Assert.Equal(4, All<GridPart>().Length);

        // A beam refused for lying along another keeps none of the joints that the unit or a rod made to it.
        var rod = Part<Rod>(W(1.25f, -0.5f));
        var unitJoints = cu.GetComponents<Joint>().Length;
        var rodJoints = rod.GetComponents<Joint>().Length;
        var rodModels = rod.GetComponentsInChildren<JointModel>().Length;
        Draw(0, W(0, 0), W(0.75f, 0));
        Draw(0, W(1.25f, 0.25f), W(0.75f, 0.75f));
        Assert.Equal(4, All<GridPart>().Length);
        Assert.Equal(unitJoints, cu.GetComponents<Joint>().Length);
        Assert.Equal(rodJoints, rod.GetComponents<Joint>().Length);
        Assert.Equal(rodModels, rod.GetComponentsInChildren<JointModel>().Length);
        SavedJointsNameParts();
    }

    /// <summary>Every part that the saved rover's joints connect to is a part of the rover.</summary>
    static void SavedJointsNameParts()
    {
        var json = StorageModel.GetRoverJson(GameHandler.Instance.CurrentRover);
        var ids = Regex.Matches(json, "\"Id\":\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.All(Regex.Matches(json, "\"Secondary\\w+Id\":\"([^\"]*)\""), m => Assert.Contains(m.Groups[1].Value, ids));
    }

    [Fact]
    public void SpringsAndHydraulics()
    {
        Sandbox();
        Draw(0, W(0.25f, 0), W(2, 0));
        Draw(0, W(1, -0.5f), W(1, 0.5f));
        var b1 = Part<Beam>(W(0.25f, 0));
        var b2 = Part<Beam>(W(1, -0.5f));

        Draw(2, W(1.75f, 0), W(1, 0.25f));
        var spring = All<Spring>().Single();
        Assert.Same(b1, spring.startBeam);
        Assert.Same(b2, spring.endBeam);
        Assert.Same(spring.Joint, b1.GetComponents<SpringJoint>().Single());
        Assert.Equal(b2.GetComponent<Rigidbody>(), spring.Joint.connectedBody);

        Draw(3, W(1.5f, 0), W(1, -0.25f));
        var ram = All<Hydraulic>().Single();
        Assert.Equal(5000, ((SpringJoint)ram.Joint).spring);
        Assert.Equal(b2.GetComponent<Rigidbody>(), ram.Joint.connectedBody);

        // Ending on the start beam or off any beam is discarded.
        Draw(2, W(1.5f, 0), W(1.75f, 0));
        Draw(2, W(1.5f, 0), W(2.5f, 1));
        Assert.Single(All<Spring>());
        Assert.Equal(2, b1.GetComponents<SpringJoint>().Length);
    }

    [Fact]
    public void PlacedParts()
    {
        Sandbox();
        Draw(0, W(0.25f, 0), W(2, 0));
        Draw(0, W(1, -0.75f), W(1, 0.75f));
        Draw(4, W(0.75f, 0.5f), W(1.5f, 0.5f));
        var b1 = Part<Beam>(W(0.25f, 0));
        var b2 = Part<Beam>(W(1, -0.75f));
        var rod = Part<Rod>(W(0.75f, 0.5f));

        // One turn of the wheel faces the tire back along its beam.
        Place(menu.AddTire, W(2, 0), 1);
        var tire = All<Tire>().Single();
        Near(W(2, 0), tire.transform.position);
        Near(Vector3.left, tire.transform.forward);
        Assert.Equal(b1.GetComponent<Rigidbody>(), tire.Joint.connectedBody);

        Assert.True(Joined<FixedJoint>(b2, b1));
        Place(menu.AddBearing, W(1, 0));
        Assert.Single(All<Bearing>());
        Assert.False(Joined<FixedJoint>(b1, b2) || Joined<FixedJoint>(b2, b1));
        Assert.True(Joined<HingeJoint>(b1, b2) || Joined<HingeJoint>(b2, b1));

        Place(menu.AddMotor, W(1.5f, 0.5f));
        Assert.Equal(rod.GetComponent<Rigidbody>(), All<Motor>().Single().Joint.connectedBody);

        Place(menu.AddSteering, W(1, -0.5f));
        Assert.Equal(b2.GetComponent<Rigidbody>(), All<Steering>().Single().SteeringJoint.connectedBody);

        Place(menu.AddRotor, W(1.5f, 0));
        Assert.Equal(b1.GetComponent<Rigidbody>(), All<Rotor>().Single().Joint.connectedBody);

        // A motor needs a rod: released over a beam it builds nothing.
        Place(menu.AddMotor, W(0.75f, 0));
        Assert.Single(All<Motor>());
        Assert.Empty(All<DraggableObject>());
    }

    [Fact]
    public void MirrorBuilding()
    {
        Sandbox();
        menu.MirrorXChanged(true);
        Draw(0, W(0.25f, 0), W(2, 0));
        Draw(0, W(1, -0.5f), W(1, 0.5f));
        var copy = Part<Beam>(W(-0.25f, 0));
        Near(W(-2, 0), copy.EndPos);
        Assert.True(Joined<FixedJoint>(GameHandler.Instance.CurrentRover, copy));
        Assert.True(Joined<FixedJoint>(Part<Beam>(W(-1, -0.5f)), copy));

        Draw(2, W(1.75f, 0), W(1, 0.25f));
        var springs = All<Spring>();
        Assert.Equal(2, springs.Length);
        var mirrored = springs.Single(s => s.startBeam == copy);
        Assert.True((W(-1.75f, 0) - mirrored.StartPos).magnitude < 0.01f);
        Assert.Equal(Part<Beam>(W(-1, -0.5f)).GetComponent<Rigidbody>(), mirrored.Joint.connectedBody);

        // A copy whose mirrored end finds no beam is dropped.
        menu.MirrorXChanged(false);
        Draw(0, W(2, -0.5f), W(2, 0.5f));
        menu.MirrorXChanged(true);
        Draw(2, W(1.5f, 0), W(2, 0.25f));
        Assert.Equal(3, All<Spring>().Count(s => s.Joint != null));
        Assert.Equal(3, All<Spring>().Length);

        // Mirrored in Y, a beam on y = 0 falls on its own copy: the copy is refused and the unit keeps no joint to it.
        menu.ClearAll();
        Engine.Step(15);
        menu.MirrorXChanged(false);
        menu.MirrorYChanged(true);
        Draw(0, W(0.25f, 0), W(2, 0));
        Assert.Single(All<Beam>());
        Assert.Single(GameHandler.Instance.CurrentRover.GetComponents<Joint>());
        SavedJointsNameParts();
    }

    [Fact]
    public void Selection()
    {
        Sandbox();
        Draw(0, W(0.25f, 0), W(2, 0));
        Draw(0, W(1, -0.5f), W(1, 0.5f));
        var b1 = Part<Beam>(W(0.25f, 0));
        var b2 = Part<Beam>(W(1, -0.5f));
        var colour = b1.GetComponentInChildren<Renderer>().material.color;

        Click(W(1.5f, 0));
        Assert.True(b1.IsSelected);
        Assert.NotEqual(colour, b1.GetComponentInChildren<Renderer>().material.color);
        Click(W(1.5f, 0));
        Assert.False(b1.IsSelected);
        Assert.Equal(colour, b1.GetComponentInChildren<Renderer>().material.color);

        // Removing a bearing gives back the fixed joint it replaced.
        Place(menu.AddBearing, W(1, 0));
        Click(W(1, 0));
        Assert.True(All<Bearing>().Single().IsSelected);
        menu.Remove();
        Engine.Step(15);
        Assert.Empty(All<Bearing>());
        Assert.True(Joined<FixedJoint>(b1, b2) || Joined<FixedJoint>(b2, b1));
        Assert.Empty(b1.GetComponents<HingeJoint>().Concat(b2.GetComponents<HingeJoint>()));

        Place(menu.AddTire, W(2, 0));
        Click(W(2, 0.5f));
        menu.FlipTire();
        Engine.Step();
        Near(Vector3.left, All<Tire>().Single().transform.forward);

        // The tire is still selected: Remove deletes it with the clicked beam.
        Click(W(1, -0.25f));
        menu.Remove();
        Engine.Step(15);
        Assert.Equal(new BasePart[] { b1 }, All<BasePart>().Where(p => !(p is CentralUnit)));

        menu.ClearAll();
        Engine.Step(15);
        Assert.Same(GameHandler.Instance.CurrentRover, All<BasePart>().Single());
    }

    [Fact]
    public void Undo()
    {
        Sandbox();
        Draw(0, W(0.25f, 0), W(2, 0));
        Draw(0, W(1, -0.5f), W(1, 0.5f));
        Assert.True(menu.UndoBtn.gameObject.activeSelf);
        // Clearing is undone as a whole, then the last drawn beam.
        menu.ClearAll();
        Engine.Step(15);
        Assert.Empty(All<Beam>());
        menu.Undo();
        Engine.Step(30);
        Assert.Equal(2, All<Beam>().Length);
        menu.Undo();
        Engine.Step(30);
        var beam = All<Beam>().Single();
        Near(W(0.25f, 0), beam.StartPos);
        Assert.True(Joined<FixedJoint>(GameHandler.Instance.CurrentRover, beam));
    }

    [Fact]
    public void BuildingPlane()
    {
        Sandbox();
        var plane = Find<buildingPlane>().transform;
        Near(Vector3.back, plane.up);
        Draw(0, W(0.25f, 0), W(1.5f, 0));
        Near(W(0, 0), plane.position);

        // A quarter turn to the left with the middle button: the view looks along -x.
        Input.SetMouseButton(2, true);
        Engine.Step();
        Input.mousePosition -= new Vector3(180, 0, 0);
        Engine.Step();
        Input.SetMouseButton(2, false);
        Engine.Step(15);
        Near(Vector3.right, plane.up);
        MouseAt(new Vector3(1.5f, 0, -0.52f));
        Engine.Step();
        Near(new Vector3(1.5f, 0, 0), plane.position);
    }

    [Fact]
    public void JointRules()
    {
        Sandbox();
        GridPart Make<B>(float x0, float y0, float x1, float y1) where B : BaseGridBuilder
        {
            var builder = Find<B>();
            var part = builder.CreatePart(new Vector3(x0, y0, 0), 0);
            builder.FinalizePartObj(part, new Vector3(x0, y0, 0), new Vector3(x1, y1, 0));
            return part.GetComponent<GridPart>();
        }
        var beam = Make<BeamBuilder>(0, 0, 2, 0);
        var cross = Make<BeamBuilder>(1, -1, 1, 1);
        var rod = Make<RodBuilder>(1.5f, -1, 1.5f, 1);
        var link = Make<LinkBuilder>(0.5f, -1, 0.5f, 1);

        Assert.True(BaseGridBuilder.MakeJoint(cross, beam));
        Assert.True(Joined<FixedJoint>(cross, beam));
        // A rod joined to a beam is fixed; a beam joined to a rod lets the rod turn about its length.
        Assert.True(BaseGridBuilder.MakeJoint(rod, beam));
        Assert.True(Joined<FixedJoint>(rod, beam));
        Assert.True(BaseGridBuilder.MakeJoint(beam, rod));
        Assert.True(Joined<HingeJoint>(rod, beam));
        Near(Vector3.forward, rod.GetComponent<HingeJoint>().axis);
        Assert.True(BaseGridBuilder.MakeJoint(link, beam));
        Assert.True(BaseGridBuilder.MakeJoint(beam, link));
        Assert.Equal(2, link.GetComponents<ConfigurableJoint>().Count(j => j.connectedBody == beam.GetComponent<Rigidbody>()));
        // Links join each other only near an end of the first.
        var atEnd = Make<LinkBuilder>(0.5f, 1, -0.5f, 1);
        var midSpan = Make<LinkBuilder>(0, -0.5f, 1, -0.5f);
        Assert.True(BaseGridBuilder.MakeJoint(atEnd, link));
        Assert.True(Joined<ConfigurableJoint>(atEnd, link));
        Assert.False(BaseGridBuilder.MakeJoint(midSpan, link));

        // Refused: rod with rod, rod with link, and parts lying along each other.
        var rod2 = Make<RodBuilder>(1, 0.5f, 2, 0.5f);
        var along = Make<BeamBuilder>(1, 0, 3, 0);
        Assert.False(BaseGridBuilder.MakeJoint(rod2, rod));
        Assert.False(BaseGridBuilder.MakeJoint(rod, link));
        Assert.False(BaseGridBuilder.MakeJoint(link, rod));
        Assert.False(BaseGridBuilder.MakeJoint(along, beam));
        Assert.Equal(2, rod.GetComponents<Joint>().Length);
        Assert.Equal(2, link.GetComponents<Joint>().Length);
        Assert.Empty(rod2.GetComponents<Joint>().Concat(along.GetComponents<Joint>()).Concat(midSpan.GetComponents<Joint>()));
    }

    [Fact]
    public void GridPartDiscards()
    {
        Sandbox();
        Draw(0, W(0, 0), W(1, 1));
        Draw(1, W(-0.25f, 0), W(-0.25f, -1));
        Assert.Equal(2, All<GridPart>().Length);

        // Too short: both ends snap to one grid point on the central unit.
        Draw(0, W(0.5f, 0), W(0.55f, 0.05f));
        Assert.Equal(2, All<GridPart>().Length);
        // Both ends within reach of the diagonal beam, though it crosses it.
        Draw(0, W(0.25f, 0), W(0.25f, 0.5f));
        Assert.Equal(2, All<GridPart>().Length);
        // A rod across the link alone: the pair is refused.
        Draw(4, W(-0.75f, -0.75f), W(0.25f, -0.75f));
        Assert.Equal(2, All<GridPart>().Length);
        Draw(0, W(2, -1), W(3, -1));
        Assert.Equal(2, All<GridPart>().Length);
    }

    [Fact]
    public void LineTests()
    {
        Vector3 o = Vector3.zero, x1 = Vector3.right, x2 = 2 * x1, x3 = 3 * x1, y1 = Vector3.up;
        Assert.True(Utils.IsSameLine(o, x2, x2, o));
        Assert.True(Utils.IsSameLine(o, x2, o, x2));
        Assert.False(Utils.IsSameLine(o, x2, o, x1));

        Assert.True(Utils.IsParallel(o, x1, x3 + y1, x1 + y1));
        Assert.False(Utils.IsParallel(o, x1, o, new Vector3(1, 0.01f, 0)));

        // On the way from start to end, and more than 0.125 short of the end on the grid.
        Assert.True(Utils.IsPointOnVector(x1, o, x2));
        Assert.False(Utils.IsPointOnVector(new Vector3(1.9f, 0, 0), o, x2));
        Assert.True(Utils.IsPointOnVector(new Vector3(1.9f, 0, 0), o, x2, false));
        Assert.False(Utils.IsPointOnVector(-x1, o, x2));
        Assert.False(Utils.IsPointOnVector(x3, o, x2));
        Assert.False(Utils.IsPointOnVector(x1 + y1, o, x2));

        // Only collinear, overlapping segments share a line.
        Assert.True(Utils.IsSameLinePartially(o, x2, x1, x3));
        Assert.True(Utils.IsSameLinePartially(x2, o, o, x2));
        Assert.False(Utils.IsSameLinePartially(o, x1, x2, x3));
        Assert.False(Utils.IsSameLinePartially(o, x2, y1, x2 + y1));
        Assert.False(Utils.IsSameLinePartially(o, x2, x1 - y1, x1 + y1));

        Vector3 at;
        Assert.True(Utils.LineLineIntersection(out at, o, x1, x2 + y1, y1));
        Near(x2, at);
        Assert.False(Utils.LineLineIntersection(out at, o, x1, y1, x1));
        Assert.False(Utils.LineLineIntersection(out at, o, x1, Vector3.forward, y1));
    }

    [Fact]
    public void GridSnapping()
    {
        // Steps of 0.25; a half step rounds to even.
        Near(new Vector3(1.25f, -0.25f, 0), Grid.GetGridPositionFromWorld(new Vector3(1.13f, -0.37f, 0.125f)));

        Sandbox();
        MouseAt(W(0, 0));
        Engine.Step();
        MouseAt(W(1.1f, 0.4f));
        Near(W(1, 0.5f), Grid.GetGridPosition(Input.mousePosition).Value);
        // From a start, the end keeps to an axis or a diagonal.
        MouseAt(W(1.5f, 0.3f));
        Near(W(1.5f, 0), Grid.Get45GridPosition(W(0.25f, 0), Input.mousePosition).Value);
        MouseAt(W(1.5f, 0.75f));
        Near(W(1.25f, 1), Grid.Get45GridPosition(W(0.25f, 0), Input.mousePosition).Value);

        Find<buildingPlane>().gameObject.SetActive(false);
        Assert.Null(Grid.GetGridPosition(Input.mousePosition));
        Assert.Null(Grid.Get45GridPosition(W(0.25f, 0), Input.mousePosition));
    }
}
