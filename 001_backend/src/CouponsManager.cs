/*
 * Tracks how many coupons are in flight and raises UnityEvents when that count leaves zero and
 * when it returns to zero, so listeners can begin and end spawning effects. Callers add coupons,
 * then remove them one at a time as each lands, notifying CouponReachedDestination subscribers
 * along the way. A coroutine can also pulse a UI animator trigger at a fixed interval while a
 * caller-supplied condition holds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class CouponsManager : MonoBehaviour {

    public static CouponsManager Instance;
	public int FlyingCoupon { get; private set;}
	public event System.Action CouponReachedDestination;
	public UnityEvent OnCouponSpawnedBegin;
	public UnityEvent OnCouponSpawned;
	public UnityEvent OnCouponSpawnedEnd;

    [SerializeField]
    Transform[] CouponsPrefab;

    [SerializeField]
    private BezierCurve bezierRefCurve;
    [SerializeField]
    private GameObject targetUIElement;
    [SerializeField]
    private string UIAnimationTrigger;

	// Use this for initialization
	void Awake()
	{
		Instance = this;
	}
	void OnDestroy()
	{
		Instance = null;
	}

    public void StartSpawningCoupon()
    {
        OnCouponSpawnedBegin.Invoke();
    }

    public void EndSpawningCoupon()
    {
        OnCouponSpawnedEnd.Invoke();
    }
    
    public void SpawnCoupon(Vector3 location, int coinIndex)
    {
    }
// AddingCoupon
	public void AddFlyingCoupon(bool autoSpawning = true, int amount = 1)
	{
		// The begin event fires only on the step from zero: adding 3 from 0 fires it once and sets
		// the count to 3.
		if(FlyingCoupon == 0)
		{
			if(autoSpawning)
				StartSpawningCoupon();				
		}
		FlyingCoupon += amount;
	}

// RemovingCoupon
	public void RemoveFlyingCoupon(bool autoEndSpawning = true)
	{
		FlyingCoupon--;
		// The end event fires only when a decrement lands exactly on 0, for example the third
		// removal after adding 3.
		if(FlyingCoupon == 0)
		{
			if(autoEndSpawning)
				EndSpawningCoupon();
		}
	}

    public IEnumerator TriggerTargetUIWhile(float triggerTimeInterval, System.Func<bool> condition)
    {
        Animator targetAnim = targetUIElement.GetComponent<Animator>();

        while(condition())
        {
            targetAnim.SetTrigger(UIAnimationTrigger);
            yield return new WaitForSeconds(triggerTimeInterval);
        }
    }

	public void HandleUpdateCouponCount()
	{
		if (CouponReachedDestination != null)
			CouponReachedDestination();
	}

	public void UpdateAmountAndRemove()
	{
		if (CouponReachedDestination != null)
			CouponReachedDestination();
		RemoveFlyingCoupon();
	}

	private IEnumerator UpdateCoupon(Transform coupon)
	{
		yield return new WaitForSeconds(6f);
		if(coupon != null)
        {
            Destroy(coupon.gameObject);
        }
		RemoveFlyingCoupon();
	}
	
	public void RemoveAllCoupons()
	{
		FlyingCoupon = 0;
		HandleUpdateCouponCount();
	}
}
