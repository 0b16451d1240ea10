/*
 * Extends the Bezier mover by raising arriveAtDestination after the base Animator trigger fires.
 */
using System;

public class FlyingCoin : BezierPosToCamMover {

	public event Action arriveAtDestination;
	
	public override void EndingEvents()
	{
        base.EndingEvents();
		arriveAtDestination();
	}
}
