/*
 * Collects timed debug shapes in a static list and draws them as Gizmos. Add calls are ignored
 * unless the drawer is active. Draw renders each element, subtracts the frame's deltaTime from its
 * remaining duration, then drops those at zero or below, so an element lives for about its
 * duration in seconds of drawn frames. Turning the drawer off clears pending elements.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for a queued shape, holding its remaining lifetime in seconds and its Gizmo colour.
/// </summary>
public abstract class DebugDrawerElement
{
	public float	myDuration ;
	public Color	myColor ;

	public abstract void Draw() ;
}

public class DebugDrawerLine : DebugDrawerElement
{
	public Vector3	myExtremity1;
	public Vector3	myExtremity2;

	public override void Draw()
	{
		Gizmos.color	= myColor;
		Gizmos.DrawLine(myExtremity1, myExtremity2);
	}
}

public class DebugDrawerSphere : DebugDrawerElement
{
	public Vector3	myCenter;
	public float	myRadius;
	public bool		myIsWired;

	public override void Draw()
	{
		Gizmos.color	= myColor;
		
		if (myIsWired)
		{
			Gizmos.DrawWireSphere(myCenter, myRadius);
		}
		else
		{
			Gizmos.DrawSphere(myCenter, myRadius);
		}
	}
}

public class DebugDrawerText : DebugDrawerElement
{
	public Vector3 myPos;
	public string myText;
	public override void Draw()
	{

	}
}

public class DebugDrawer
{
	/// <summary>
	/// Shared by all callers; elements stay here until their duration runs out or the drawer is
	/// switched off.
	/// </summary>
	private static List<DebugDrawerElement> myElementsToDraw = new List<DebugDrawerElement>(10);

	private static bool myIsActive = false;

    public static void SetActive(bool onOff)
    {
        // Clears only on an active-to-inactive switch, so shapes queued before switching off are
        // not drawn later.
        if (!onOff && myIsActive)
        {
            myElementsToDraw.Clear();
        }

        myIsActive = onOff;
    }

    public static bool IsActive()
    {
        return myIsActive;
    }

    public static void AddLine(Vector3 anExtremity1, Vector3 anExtremity2, Color aColor, float aDuration = 1)
	{
		if (!myIsActive)
			return;

        DebugDrawerLine _element = new DebugDrawerLine();

		_element.myExtremity1 = anExtremity1;
		_element.myExtremity2 = anExtremity2;
		_element.myColor = aColor;
		_element.myDuration	= aDuration;

		myElementsToDraw.Add(_element);
	}

	public static void AddSphere(Vector3 aPosition, float aRadius, Color aColor, float aDuration = 1, bool wireSphere = false)
	{
		if (!myIsActive)
			return;

		DebugDrawerSphere element = new DebugDrawerSphere();
		element.myCenter = aPosition;
		element.myRadius = aRadius;
		element.myColor = aColor;
		element.myDuration = aDuration;
		element.myIsWired = wireSphere;
		
		myElementsToDraw.Add(element);
	}

	public static void AddText(Vector3 aPosition, string aTextBlock, float aDuration = 1)
	{
		if (!myIsActive)
			return;

		DebugDrawerText element = new DebugDrawerText();
		element.myPos = aPosition;
		element.myText = aTextBlock;
		element.myDuration = aDuration;

		myElementsToDraw.Add(element);
	}

	public static void Draw()
	{
        if (!myIsActive)
            return;

		for (int i = 0; i < myElementsToDraw.Count; ++i)
		{
			myElementsToDraw[i].Draw();
			// If Draw runs once per frame at 60 frames per second, an element with the default
			// duration of 1 is drawn about 60 times before removal.
			myElementsToDraw[i].myDuration -= Time.deltaTime;
		}

		RemoveExpiredElements();
	}

    private static void RemoveExpiredElements()
    {
        int myNbElements = myElementsToDraw.Count;
        // Advancing i only when nothing is removed keeps it on the element that shifted into the
        // removed slot.
        for (int i = 0; i < myNbElements; )
        {
            if (myElementsToDraw[i].myDuration <= 0)
            {
                myElementsToDraw.RemoveAt(i);
                --myNbElements;
            }
            else
            {
                ++i;
            }
        }
    }
}
