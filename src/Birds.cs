using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns flocks of birds at random points inside the grass bounds by day, and removes birds once
/// they leave those bounds.
/// </summary>
public class Birds : MonoBehaviour {
	public List<GameObject> _birds = null;
	public GameObject bird01Prefab = null;
	public GameObject bird02Prefab = null;
	
public int MinFlockSize = 1;
public int MaxFlockSize = 3;

float lastSpawnTime;
public float CruisingSpeed = 20;
public float flockSpawnInterval = 30;
public int MaxTotalBirds = 20;
public GameObject background;
void Start()
{
	NewFlock();
}


public void NewFlock()
	{
		
		// The int overload of Random.Range excludes its upper bound, so with 1 and 3 a flock has
		// one or two birds, never three.
		int spawnSize = Random.Range(MinFlockSize, MaxFlockSize);
		Bounds bounds = background.GetComponent<Grass>().grassBounds;		
		
		for(int i = 0; i < spawnSize; i++)
		{
			
			// Generating a random location
			Vector3 loc = new Vector3();
			loc.x = Random.Range(bounds.min.x, bounds.max.x);
			loc.y = Random.Range(bounds.min.y, bounds.max.y);
			loc.z = 0;

		
			// Generating a random velocity capped at cruising speed
			Vector3 vel = new Vector3();
			// The heading is aimed at a second random point in the grass, so a bird always starts
			// out crossing the field.
			vel.x = Random.Range(bounds.min.x, bounds.max.x);
			vel.y = Random.Range(bounds.min.y, bounds.max.y);
			vel.z = 0;
			vel -= loc;
			// If both random points coincide, Normalize leaves a zero vector and that bird does
			// not move.
			vel.Normalize();
			vel *= CruisingSpeed;
			NewBird(loc,vel);
			
		

		}
	}

	public void NewBird(Vector3 loc, Vector3 vel)
	{
		// Returns 1 or 2 because the upper bound is exclusive, so each prefab is chosen about half
		// the time.
		int birdNum = Random.Range(1,3);
		
		Vector3 animateOrientation = CalculateAnimationOrientation(vel);
		GameObject prefab = birdNum == 1 ? bird01Prefab : bird02Prefab;
		
		GameObject bird = Instantiate(prefab);
		// Birds are parented under the game object rather than the flock, so they move with the
		// scene.
		bird.transform.SetParent(Game.Instance.transform);
		bird.GetComponent<Bird>().SetPosition(loc);		
		bird.GetComponent<Bird>().StartFlying(animateOrientation);
		_birds.Add(bird);

	}
	
	/// Calculate bird billboard animation orientation 
	/// 1. This algorithm normalize the director vector of the bird
	/// 2. Find the nearest animation direction vector.
	/// 3. Calculate the bird animation orientation, by nearest direction vector * magnitude of bird velocity.
	/// @params oldVelocity (Vector3) - Bird velocity vector
	/// @return animationOrientation(Vector3) - the bird billboard animation orientation.	
		
	Vector3 CalculateAnimationOrientation(Vector3 oldVelocity)
	{
		Vector3 animationOrientation = oldVelocity;		
		animationOrientation.Normalize();
		Vector3 director = Vector3.zero;
		// Acts as a running minimum distance; any unit-vector distance is at most 2, so the first
		// direction always replaces it.
		float minRange = 1000.0f;
		List<Vector3> directions = new List<Vector3>();
		directions.Add(new Vector3(-1,1,0)); 
		directions.Add(new Vector3(1,1,0));
		directions.Add(new Vector3(-2,-1,0));
		directions.Add(new Vector3(2,-1,0));
		
		for(int i = 0; i < 4; i++)
		{
			// Each direction is normalized before comparing, e.g. (2,-1) becomes about
			// (0.894,-0.447), so distances compare unit vectors.
			directions[i] = directions[i].normalized;
			float range = Vector3.Distance(animationOrientation, directions[i]);
			if(range < minRange)
			{
				minRange = range;
				director = directions[i];	// set our animation orientation als Director
			}
		}
		
		animationOrientation = director;		
		// The result keeps the speed but snaps the heading, e.g. a velocity of (0,20) maps to
		// about (-14.1,14.1).
		animationOrientation *= oldVelocity.magnitude;
		
		/// Convert bird orientation normal array with a zoom multiply by bird magnitude velocity
		return animationOrientation;		
	}
		
		
		
	
	


void Update()
	{	
		
		// Birds do nothing until the weather exists, since day and night cannot be told without
		// it.
		if(null == Weather.Instance) { return;} 
		
		
		bool day = !(Weather.Instance.IsNight() || Weather.Instance.IsRaining());
		
		
		// Want to spawn new birds periodically
		if(day && Time.time - lastSpawnTime > flockSpawnInterval && _birds.Count < MaxTotalBirds)
		{
			NewFlock();
			lastSpawnTime = Time.time;
		}
		
		
		

		for(int i = 0; i < _birds.Count; i++)
		{

			if(!background.GetComponent<Grass>().grassBounds.Contains(_birds[i].transform.position))
			{
				
				
				GameObject bird = _birds[i];
				_birds.Remove(bird);
				Destroy(bird);
				// Stepping back after the removal keeps the loop from skipping the bird that
				// shifted into this slot.
				i--;
			}
			
			
		}		
		
	}





}
