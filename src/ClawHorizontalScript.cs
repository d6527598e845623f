/*
 * Runs the claw as a small state machine over a Rigidbody2D. Trigger entries count passes, start
 * the drop, check the catch at LiftTrigger and kill cats at TopTrigger. Update runs the drop and
 * return timers. FixedUpdate pushes the body toward targetVelocity and slides the side walls
 * toward their targets. MainScript sets isInProgress and isOver and calls returnToCentre, and this
 * class calls MainScript's isClawEmpty and killCats. drop, lift and returnToCentre each set
 * exactly one of the three phase flags, and restart clears all three.
 */
using UnityEngine;

public class ClawHorizontalScript : MonoBehaviour
{
	private Vector3 targetVelocity;
	
	/// <summary>
	/// Trigger passes left before a drop. Each wall hit costs 2 and each DropTrigger pass costs 1.
	/// </summary>
	private int dropCount;
	private bool isInLeft = false;
	private bool isInRight = false;
	
	public bool isInProgress = false;
	public bool isOver = false;

	private int misses = 0;
	private float dropWait = 0;
	private float dropTime = 0;
	private bool isDropping = false;
	private bool isLifting = false;
	private bool isReturning = false;
	private float restartWait = 0;
	public bool isClawClosed = false;
	
	/// <summary>
	/// The walls move toward these x targets. bringInWalls narrows them by 4 each time, from -29 to
	/// -25, -21 and -17, then stops because -17 is not below -18. The right target mirrors this
	/// down to 17.
	/// </summary>
	private float leftTarget = -29.0f;
	public GameObject leftWall;
	private float rightTarget = 29.0f;
	public GameObject rightWall;
	
	public GameObject Fish;
	private bool isSpawnedFish = false;
	private bool isLoweringFish = false;
	private bool isLoweredFish = false;
	
	public GameObject Win;
	public GameObject RestartText;
	
	// Use this for initialization
	void Start () {
		transform.position = new Vector3(0, 70, 0);
		Win.SetActive(false);
	}
	
	/// <summary>
	/// Clears every phase and sends the claw sideways at speed 10. Since &amp;&amp; binds tighter
	/// than ||, being inside LeftTrigger forces rightward. Being inside RightTrigger alone forces
	/// leftward. Otherwise the direction is random.
	/// </summary>
	void restart(int _steps)
	{
		isLifting = false;
		isDropping = false;
		isReturning = false;
		
		if(Random.value > 0.5f && isInRight == false || isInLeft == true)
		{
			targetVelocity = 10.0f * new Vector3(1, 0, 0);
		}
		else
		{
			targetVelocity = 10.0f * new Vector3(-1, 0, 0);
		}
		
		dropCount = _steps;
	}
	
	
	// Update is called once per frame
	void Update () {
		
		// While the winning fish are lowered, the claw opens and stops once it is below y 24.
		if(isLoweringFish == true)
		{
			if(transform.position.y < 24)
			{
				isClawClosed = false;
				targetVelocity = new Vector3(0, 0, 0);
			}
		}
		
		// spawnFish runs once, guarded by isSpawnedFish. Space reloads scene 0.
		if(isOver == true)
		{
			RestartText.SetActive(true);
			if(Input.GetKeyDown(KeyCode.Space))
			{
				Application.LoadLevel(0);
			}
			leftTarget = -29.0f;
			rightTarget = 29.0f;
			
			if(isSpawnedFish == false)
			{
				spawnFish();
			}
		}
		else
		{
			if(isInProgress == true)
			{
				if(isDropping == true)
				{
					// dropWait starts at 2 s in drop. When it crosses zero there is a 30% chance
					// of a feint, a restart with one step left. Otherwise the claw descends at 32
					// for 3 s.
					if(dropWait > 0)
					{
						dropWait -= Time.deltaTime;
						if(dropWait < 0)
						{
							if(Random.value < 0.3)
							{
								restart(1);
							}
							else
							{
								targetVelocity = -32 * new Vector3(0, 1, 0);
								dropTime = 3.0f;
							}
						}
					}
					if(dropTime > 0)
					{
						dropTime -= Time.deltaTime;
						// The claw closes halfway through the descent and lifts when the timer
						// runs out.
						if(dropTime < 1.5f)
						{
							isClawClosed = true;
						}
						if(dropTime < 0)
						{
							lift();
						}
					}
				}
				if(isReturning == true)
				{
					// After returnToCentre the claw falls until below y 36, waits 1 s, then
					// restarts with 8 to 16 steps.
					if(restartWait > 0)
					{
						restartWait -= Time.deltaTime;
						if(restartWait < 0)
						{
							restart(Mathf.RoundToInt(8 + 8 * Random.value));
						}
					}
					else
					{
						if(transform.position.y < 36)
						{
							restartWait = 1.0f;
							targetVelocity = new Vector3(0, 0, 0);
						}
					}
				}
			}
		}
	}
	
	void spawnFish()
	{
		transform.position = new Vector3(0, 52, 0);
		
		// Places a 3 by 3 grid of fish around (0, 49), each with a random rotation up to 180
		// degrees.
		for(int i = -1; i <= 1; i++)
		{
			for(int j = -1; j <= 1; j++)
			{
				Instantiate(Fish, new Vector3(0 + i, 49 + j, 0), Quaternion.AngleAxis(Random.value * 180.0f, new Vector3(0, 0, 1)));
			}
		}
		
		Win.SetActive(true);
		isClawClosed = true;
		isSpawnedFish = true;
		isLoweringFish = true;
		targetVelocity = 4 * new Vector3(0, -1, 0);
	}
	
	/// <summary>
	/// Leaving a side trigger clears its flag, which restart reads to choose the direction.
	/// </summary>
	void OnTriggerExit2D(Collider2D other)
	{
		if(other.name == "LeftTrigger")
		{
			isInLeft = false;
		}
		if(other.name == "RightTrigger")
		{
			isInRight = false;
		}
	}
	
	void OnTriggerEnter2D(Collider2D other)
	{
		if(isOver == false)
		{
			if(other.name == "LeftTrigger")
			{
				isInLeft = true;
			}
			if(other.name == "RightTrigger")
			{
				isInRight = true;
			}
		
			// Pass counting and wall bounces only happen while moving sideways, outside every
			// phase.
			if(isDropping == false && isLifting == false && isReturning == false)
			{
				if(other.name == "LeftTrigger")
				{
					targetVelocity = 10.0f * new Vector3(1, 0, 0);
					dropCount -= 2;
				}
				if(other.name == "RightTrigger")
				{
					targetVelocity = 10.0f * new Vector3(-1, 0, 0);
					dropCount -= 2;
				}
				if(other.name == "DropTrigger")
				{
					dropCount--;
				}
				if(dropCount <= 0)
				{
					drop();
				}
			}
			
			if(isLifting == true)
			{
				if(other.name == "LiftTrigger")
				{
					// A lift with no living cat near the claw counts as a miss. It restarts with
					// 10 to 20 steps and opens the claw. Two misses in a row narrow the walls, and
					// any catch resets the count.
					if(GameObject.Find("Main").GetComponent<MainScript>().isClawEmpty())
					{
						restart(Mathf.RoundToInt(10 + 10 * Random.value));
						isClawClosed = false;
						misses++;
						if(misses >= 2)
						{
							bringInWalls();
							misses = 0;
						}
					}
					else
					{
						misses = 0;
					}
				}
				// At the top the caught cats are killed and the claw drops back from the centre.
				if(other.name == "TopTrigger")
				{
					GameObject.Find("Main").GetComponent<MainScript>().killCats();
					returnToCentre();
				}
			}
		}
	}
	
	void drop()
	{
		isDropping = true;
		isLifting = false;
		isReturning = false;
		dropWait = 2.0f;
		targetVelocity = new Vector3(0, 0, 0);
	}
	
	void lift()
	{
		isDropping = false;
		isLifting = true;
		isReturning = false;

		targetVelocity = 12 * new Vector3(0, 1, 0);
	}
	
	public void returnToCentre()
	{
		transform.position = new Vector3(0, 52, 0);
	
		isDropping = false;
		isLifting = false;
		isReturning = true;
		isClawClosed = false;
		targetVelocity = 12 * new Vector3(0, -1, 0);
	}
	
	void bringInWalls()
	{
		if(leftTarget < -18)
		{
			leftTarget += 4.0f;
		}
		if(rightTarget > 18)
		{
			rightTarget -= 4.0f;
		}
	}
	
	/// <summary>
	/// Applies a fixed force on each axis whenever the speed along it falls short of a nonzero
	/// target. A zero target component adds no force. Walls creep 0.02 per physics step.
	/// </summary>
	void FixedUpdate()
	{
		if(isInProgress == true || isOver == true)
		{
			if(leftWall.transform.position.x < leftTarget)
			{
				leftWall.transform.position = leftWall.transform.position + new Vector3(0.02f,0,0);
			}
			if(rightWall.transform.position.x > rightTarget)
			{
				rightWall.transform.position = rightWall.transform.position - new Vector3(0.02f,0, 0);
			}
			
			if(targetVelocity.x > 0)
			{
				if(targetVelocity.x > GetComponent<Rigidbody2D>().velocity.x)
				{
					GetComponent<Rigidbody2D>().AddForce(new Vector2(800.0f, 0.0f));
				}
			}
			if(targetVelocity.x < 0)
			{
				if(targetVelocity.x < GetComponent<Rigidbody2D>().velocity.x)
				{
					GetComponent<Rigidbody2D>().AddForce(new Vector2(-800.0f, 0.0f));
				}
			}
			if(targetVelocity.y > 0)
			{
				if(targetVelocity.y > GetComponent<Rigidbody2D>().velocity.y)
				{
					GetComponent<Rigidbody2D>().AddForce(new Vector2(0.0f, 1200.0f));
				}
			}
			if(targetVelocity.y < 0)
			{
				if(targetVelocity.y < GetComponent<Rigidbody2D>().velocity.y)
				{
					GetComponent<Rigidbody2D>().AddForce(new Vector2(0.0f, -1200.0f));
				}
			}
		}
	}
}
