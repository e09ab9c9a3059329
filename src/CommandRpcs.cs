using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// Keeps a car's pose in step across the network: the local player sends its pose to the server,
/// which relays it to every client, and remote copies ease towards the last pose received.
/// </summary>
public class CommandRpcs : NetworkBehaviour
{	
	Vector3 positionToSync;	
	Vector3 rotationToSync;		
	Vector3 tyreRotationToSync;		
	Vector3 velocityToSync;
	CarController carController;
	
    void Awake () {
    	// will make sure this object doesn't destroy when loading different scene
    	carController = GetComponent<CarController>();
        DontDestroyOnLoad(this.gameObject);
    }
	

        
    /// <summary>
    /// Front tyres steer towards the synced direction, and all tyres spin by how far the car still
    /// has to travel, so a remote car that is close to its target pose barely spins its wheels.
    /// </summary>
    void RotateTyres()
    {
    	foreach(Transform frontTyre in carController.frontTyres)
    	    frontTyre.forward = Vector3.Slerp(frontTyre.forward,tyreRotationToSync,Time.deltaTime*4);
    	
    	foreach(Transform tyre in carController.allTyres)
    	{
        	// Squared distance, not distance: a 2 unit gap gives 4, so the spin grows quickly with
        	// lag.
        	float d = (positionToSync-transform.position).sqrMagnitude;
            // Dividing by deltaTime makes the spin larger at high frame rates; at 60 fps a gap of
            // 0.01 spins 0.6 degrees a frame.
            tyre.Rotate(-Vector3.forward * (d/Time.deltaTime));	
    	}
   	}
   	
   	void TransformSync()
   	{
        // Only the owning client sends its pose, and it stops once its car has finished.
        if (isLocalPlayer && carController.state != PlayerState.FINISHED)
        {			
        	// Index 0 assumes at least one front tyre and that all front tyres share a heading.
        	CmdUpdatePos(transform.position,transform.forward,carController.frontTyres[0].transform.forward);  
        } // This will update postion and rotation to global variables if transforms change
        else if (carController.state == PlayerState.SPAWNING  || carController.state == PlayerState.WAITING)
        {
        	// Snaps with no easing while spawning or waiting, so a car placed at its start point
        	// shows there at once instead of sliding in.
        	transform.position = positionToSync; 
        	transform.forward = rotationToSync;
        } // This will update transforms to global variable initially on spawn
        else
        {   
        	RotateTyres();
        	// A factor of deltaTime*4 closes about 4/60 of the remaining gap per frame at 60 fps,
        	// so remote cars trail the received pose slightly.
        	transform.position = Vector3.Lerp(transform.position,positionToSync,Time.deltaTime*4);
        	transform.forward = Vector3.Slerp(transform.forward,rotationToSync,Time.deltaTime*4);
        } // This willl update transform to global variables from server    	
   	}  
   	
   	/// <summary>
   	/// Physics-body version of TransformSync; Update only calls TransformSync.
   	/// </summary>
   	void RigidBodySync()
   	{
        if (isLocalPlayer && carController.state != PlayerState.FINISHED)
        {			
        	CmdUpdateRigid(carController.rigid.position,carController.rigid.transform.forward,carController.frontTyres[0].transform.forward,carController.rigid.velocity);  
        } // This will update postion and rotation to global variables if transforms change
        else if (carController.state == PlayerState.SPAWNING)
        {
        	carController.rigid.position = positionToSync; 
        	carController.rigid.transform.forward = rotationToSync;
        	// Unlike TransformSync, this snap happens only while spawning, not while waiting.
        	carController.rigid.velocity = velocityToSync;
        } // This will update transforms to global variable initially on spawn
        else
        {        	
        	RotateTyres();
        	carController.rigid.position = Vector3.Lerp(carController.rigid.position,positionToSync,Time.deltaTime*4);
        	carController.rigid.transform.forward = Vector3.Slerp(carController.rigid.transform.forward,rotationToSync,Time.deltaTime*4);
        	carController.rigid.velocity = Vector3.Lerp(carController.rigid.velocity,velocityToSync,Time.deltaTime*4);
        } // This willl update transform to global variables from server    	
   	}  
   	
   	/// <summary>
   	/// Runs every frame on every copy of the car, sending a Command each frame for the local
   	/// player.
   	/// </summary>
   	void Update()
   	{
   		TransformSync();

   	}
   	
    /// <summary>
    /// Runs on the server: stores the pose and then relays it to all clients.
    /// </summary>
    [Command]
    void CmdUpdateRigid (Vector3 rigidPos,Vector3 rotation,Vector3 frntTyreRot,Vector3 velocity)
    {
    	positionToSync = rigidPos;
    	rotationToSync = rotation;
        tyreRotationToSync = frntTyreRot;
        velocityToSync = velocity;	
    	// Passes the stored tyre field, which already equals frntTyreRot.
    	RpcUpdateRigid(rigidPos,rotation,tyreRotationToSync,velocity);
    } // This will run on server and update position and rotation variables calling ClientRpc
    
    [ClientRpc]
    void RpcUpdateRigid (Vector3 rigidPos,Vector3 rotation,Vector3 frntTyreRot,Vector3 velocity)
    {
    	positionToSync = rigidPos;
    	rotationToSync = rotation;
       	tyreRotationToSync = frntTyreRot;
       	velocityToSync = velocity;	
    } // This will run on client and update position and rotation variables 
    
    /// <summary>
    /// Same server relay as CmdUpdateRigid but without velocity.
    /// </summary>
    [Command]
    void CmdUpdatePos (Vector3 rigidPos,Vector3 rotation, Vector3 frntTyreRot)
    {
    	positionToSync = rigidPos;
    	rotationToSync = rotation;
        tyreRotationToSync = frntTyreRot;
    	RpcUpdatePos(rigidPos,rotation,tyreRotationToSync);
    } // This will run on server and update position and rotation variables calling ClientRpc
    
    [ClientRpc]
    void RpcUpdatePos (Vector3 rigidPos,Vector3 rotation, Vector3 frntTyreRot)
    {
    	positionToSync = rigidPos;
    	rotationToSync = rotation;
    	tyreRotationToSync = frntTyreRot;
    } // This will run on client and update position and rotation variables 
}
