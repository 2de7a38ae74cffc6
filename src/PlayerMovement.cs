/*
 * Moves the owning player's networked first-person character. Update reads input only while the
 * cursor is locked. With MovementEnabled it drives a CharacterController with walking, running,
 * crouching, jumping and gravity, and yaws the body. Without it, mouse yaw builds up in heldYaw
 * and turns only the camera. In that disabled mode, FixedUpdate turns the controller off, pushes a
 * Rigidbody with the last move direction and records its position. When movement returns, Update
 * places the body there, applies heldYaw and re-enables the controller. Escape opens mainMenu and
 * fromMenu closes it. Non-owners skip all input.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : NetworkBehaviour
{
    [Header("Speed Settings")]
    public float walkSpeed = 6f;
    public float runSpeed = 12f;
    public float crouchSpeed = 3f;

    [Header("Gravity Settings")]
    public float jumpPower = 7f;
    public float gravity = 10f;

    [Header("Camera Settings")]
    public Camera playerCamera;
    public float lookSpeed = 2f;
    public float lookXLimit = 45f;
    public float defaultHeight = 2f;
    public float crouchHeight = 1f;

    [Header("Component Settings")]
    public GameObject mainMenu;
    [Header("Movement Settings")]
    public bool MovementEnabled = true;
    public Dictionary<int, GameObject> chunks = new Dictionary<int, GameObject>();


    /// <summary>
    /// Camera pitch in degrees, kept within plus or minus lookXLimit.
    /// </summary>
    private float rotationX = 0;
    /// <summary>
    /// Horizontal parts are rebuilt from input each frame, while y carries over between frames for
    /// jumps and gravity. FixedUpdate also reads this value as its force.
    /// </summary>
    private Vector3 moveDirection = Vector3.zero;
    private CharacterController characterController;
    private bool canMove = true;
    /// <summary>
    /// Last Rigidbody position while movement is disabled; the body is put back here on re-enable.
    /// </summary>
    private Vector3 savedPosition = Vector3.zero;
    /// <summary>
    /// Speeds captured at spawn, used to undo crouch speeds.
    /// </summary>
    private float standWalkSpeed, standRunSpeed;
    /// <summary>
    /// Holds the yaw turned while movement is disabled so mouse look can turn the camera alone and
    /// the yaw can be applied back to the body on re-enable.
    /// </summary>
    private Quaternion heldYaw;

    public override void OnNetworkSpawn()
    {
        // Speeds are recorded here, so crouch can restore them later.
        characterController=GetComponent<CharacterController>();
        standWalkSpeed = walkSpeed;
        standRunSpeed = runSpeed;
        // This runs for every spawned player on this machine, not only the owner's.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        if (!IsOwner)
        {
            // Only the owner's camera stays on, so each machine renders from its own player.
            playerCamera.enabled=false;
            playerCamera.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Undoes what Escape does in Update: the cursor is locked and hidden and the camera is active
    /// again.
    /// </summary>
    public void fromMenu()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        playerCamera.gameObject.SetActive(true);
        playerCamera.enabled=true;
    }
    void FixedUpdate()
    {
        if(!IsOwner){
            return;
        }
        if (!MovementEnabled)
        {

            // Jump sets only y. The force is twice moveDirection, so with jumpPower 7, holding
            // Jump gives an upward force of 14 in each physics step.
            if (Input.GetButton("Jump"))
            {
                moveDirection.y = jumpPower;
            }
            // Turned off on every physics step in this mode; Update turns it back on once
            // MovementEnabled is true.
            characterController.enabled = false;
            GetComponent<Rigidbody>().AddForce(moveDirection * 2);
            savedPosition = GetComponent<Rigidbody>().position;

        }
    }
    void Update()
    {   
        if(!IsOwner)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape acts only while the cursor is locked, so pressing it again with the menu open
            // does nothing here.
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                Cursor.lockState = CursorLockMode.None; // Unlock cursor
                Cursor.visible = true;

                playerCamera.gameObject.SetActive(false);
                playerCamera.enabled=false;
                mainMenu.SetActive(true);

            }

        }
        // While the menu has the cursor unlocked, both movement and look input are ignored.
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            Vector3 right = transform.TransformDirection(Vector3.right);
            // Press Left Shift to run
            bool isRunning = Input.GetKey(KeyCode.LeftShift);
            // Vertical input gives forward speed and Horizontal gives sideways speed. For example,
            // Shift held with Vertical at 1 gives runSpeed 12 along forward.
            float curSpeedX = canMove ? (isRunning ? runSpeed : walkSpeed) * Input.GetAxis("Vertical") : 0;
            float curSpeedY = canMove ? (isRunning ? runSpeed : walkSpeed) * Input.GetAxis("Horizontal") : 0;
            // Saved because the next assignment rebuilds moveDirection with a y of zero.
            float movementDirectionY = moveDirection.y;
            moveDirection = (forward * curSpeedX) + (right * curSpeedY);

            if(MovementEnabled){
                if(!characterController.enabled){
                    // The position is set while the controller is still off, then the held yaw
                    // joins the body's yaw before the controller is enabled.
                    transform.position = savedPosition;
                    transform.rotation = transform.rotation * Quaternion.Euler(0, heldYaw.eulerAngles.y, 0);
                    characterController.enabled = true;
                }
                // isGrounded reflects the previous Move call.
                if (Input.GetButton("Jump") && canMove && characterController.isGrounded)
                {
                    moveDirection.y = jumpPower;
                }
                else
                {
                    moveDirection.y = movementDirectionY;
                }

                if (!characterController.isGrounded)
                {
                    // Gravity builds up over frames. With gravity 10 and a 0.02 s frame, y falls
                    // by 0.2 per frame.
                    moveDirection.y -= gravity * Time.deltaTime;
                }

                // Handle crouch logic
                if (Input.GetKey(KeyCode.LeftControl) && canMove)
                {
                    characterController.height = crouchHeight; // Adjust to crouch height
                    // Overwrites the serialized speeds; releasing crouch restores the values they
                    // held at spawn.
                    walkSpeed = crouchSpeed;
                    runSpeed = crouchSpeed;

                }
                else
                {
                    characterController.height = defaultHeight; // Reset to default height
                    walkSpeed = standWalkSpeed;
                    runSpeed = standRunSpeed;
                }

                // Move the controller
                characterController.Move(moveDirection * Time.deltaTime);
            }

            if (canMove)
            {
                // Pitch builds up and is clamped. With the default lookXLimit of 45, the camera
                // tilts at most 45 degrees up or down.
                rotationX += -Input.GetAxis("Mouse Y") * lookSpeed;
                rotationX = Mathf.Clamp(rotationX, -lookXLimit, lookXLimit);
                if(MovementEnabled){
                    playerCamera.transform.localRotation = Quaternion.Euler(rotationX, 0, 0);
                    transform.rotation*=Quaternion.Euler(0, Input.GetAxis("Mouse X") * lookSpeed, 0);
                    // No extra yaw yet: physics mode turns the camera from the body's own yaw.
                    heldYaw=Quaternion.identity;
                }else{
                    // In disabled mode the body doesn't turn. The camera takes pitch plus the held
                    // yaw, which is applied before this frame's mouse yaw is added.
                    playerCamera.transform.localRotation = Quaternion.Euler(rotationX, heldYaw.eulerAngles.y, 0);
                    heldYaw*=Quaternion.Euler(0, Input.GetAxis("Mouse X") * lookSpeed, 0);
                    
                }
            }
        }
    }
}
