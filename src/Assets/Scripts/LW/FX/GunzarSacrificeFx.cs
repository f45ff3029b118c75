/*
 * Stops, on request, every particle system under either the left or the right flow object.
 */
using UnityEngine;

public class GunzarSacrificeFx : MonoBehaviour 
{
	public GameObject leftFlow;
	public GameObject rightFlow;
	
	private ParticleSystem[] leftFlowParticles;
	private ParticleSystem[] rightFlowParticles;
	
	void Awake()
	{
		// Children are collected once here, so particle systems added under a flow later are never
		// stopped.
		leftFlowParticles = leftFlow.GetComponentsInChildren<ParticleSystem>();
		rightFlowParticles = rightFlow.GetComponentsInChildren<ParticleSystem>();
	}
	
	public void StopFlow(bool isLeft)
	{
		if (isLeft)
		{
			foreach(ParticleSystem ps in leftFlowParticles)
			{
				ps.Stop();
			}
		}
		else
		{
			foreach(ParticleSystem ps in rightFlowParticles)
			{
				ps.Stop();
			}
		}
	}
}
