using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The sibling DPEntity, cached as parent in Awake, supplies the x and y that the pixel walks
/// change and the CollideTypes, CollideWith and MoveBy queries that the collision tests in this
/// class go through.
/// </summary>
[RequireComponent( typeof( DPEntity ) )]
public class PlatformController : MonoBehaviour
{
    #region Eventos Variables Enums e Selects

    #region Delegates

    /// <summary>
    /// OnPlayerAction2 passes an int that is usually FACING_DIR or mx, so its meaning depends on
    /// the event; OnPlayerAction3 passes the dash cooldown in seconds.
    /// </summary>
    public delegate void OnPlayerAction();
	public delegate void OnPlayerAction2(int dir);
	public delegate void OnPlayerAction3(float waitTime);

    /// <summary>
    /// Raised when a jump pressed in the air finds ground within JumpToleranceDistance below, snaps
    /// the body onto it and lets the same step start a ground jump.
    /// </summary>
    public event OnPlayerAction OnJumpTolera;

    #endregion

    #region Eventos Do Player

    #region Eventos Do Player
    public event OnPlayerAction OnJumpAction;
    public event OnPlayerAction OnAirJumpAction;
    /// <summary>
    /// Receives -1 after pushing off a wall on the left and 1 after a wall on the right.
    /// </summary>
    public event OnPlayerAction2 OnWallJumpAction;
    public event OnPlayerAction OnRopeJumpAction;

    public event OnPlayerAction OnEnterLadder;
    public event OnPlayerAction OnExitLadder;

    public event OnPlayerAction OnHitGround;

    public event OnPlayerAction3 OnDashStartWait;
    /// <summary>
    /// Receives 0 when the dash starts with no horizontal input and 1 otherwise; it is not a
    /// direction.
    /// </summary>
    public event OnPlayerAction2 OnDashStart;
    public event OnPlayerAction OnDashEnd;
    public event OnPlayerAction OnDashFail;
    public event OnPlayerAction OnDashing;
    /// <summary>
    /// Raised on each physics step of a wall slide with the current mx, so its sign tells which
    /// side the wall is on.
    /// </summary>
    public event OnPlayerAction2 OnSliding;
    public event OnPlayerAction2 OnGrab;
    public event OnPlayerAction2 OnGrabRope;
    public event OnPlayerAction OnGrabRopeSwing;
    public event OnPlayerAction OnGrabRopeMoveUp;
    public event OnPlayerAction OnGrabRopeMoveDown;
    public event OnPlayerAction2 OnGrabStartUp;
    public event OnPlayerAction2 OnGrabEndUp;
    public event OnPlayerAction2 OnGrabDown;
    public event OnPlayerAction OnCrouch;
    public event OnPlayerAction OnUnCrouch;
    #endregion

    #region Eventos Grid Movement
    /// <summary>
    /// All three grid events receive FACING_DIR; OnGridMoving fires once per frame while a step
    /// runs.
    /// </summary>
    public event OnPlayerAction2 OnGridMoveStart;
	public event OnPlayerAction2 OnGridMoving;
	public event OnPlayerAction2 OnGridMoveEnd;
    #endregion

    #endregion


    //serializable autostates
   [Header("Active Modes")]
    public bool isTopDown;
    /// <summary>
    /// Takes effect only together with isTopDown, and then FixedUpdate sends all movement through
    /// GridInput. isTopDown alone turns off jumping and keeps Awake from looking up the three grab
    /// detectors.
    /// </summary>
    public bool isTopDownGrid;
    #endregion

    /// <summary>
    /// These are input names handed to cInput by the Check methods below; SetControls replaces all
    /// seven at once.
    /// </summary>
    [Header("Input Keys")]
    public string UpKey = "Up";
    public string DownKey = "Down";
    public string LeftKey = "Left";
    public string RightKey = "Right";
	public string JumpKey = "Jump";
    public string DashKey = "Dash";
    public string RunKey = "Run";


    #region Colisões


    /// <summary>
    /// Each array lists collision type names passed to the DPEntity queries; "level" appears in the
    /// solid, wall and grid tests, while one-way platforms, ladders, ledges and ropes use their own
    /// names.
    /// </summary>
    string[] collisionTypesWallJumpAndSlide = new string[] { "level" };
	string[] collisionTypesStair = new string[] { "Stair" };
	string[] collisionTypesSolid = new string[] { "level" };
	string[] collisionTypesOneWayPlatform = new string[] { "OneWayPlatform" };
	string[] collisionTypesSolidPlusOneWay = new string[] { "level", "OneWayPlatform" };
    /// <summary>
    /// During a dash UpdateColType switches to the list without "enemy", so the pixel walk passes
    /// through enemies while dashing and is blocked by them otherwise.
    /// </summary>
    string[] ColSolidAndEnemyNormal = new string[] { "level", "enemy" };
    string[] ColSolidAndEnemyDash = new string[] { "level" };
    #endregion

    #region Collision Types

    string[] ColGrab = new string[] { "levelGrab" };
    string[] ColGrabRope = new string[] { "rope" };

    #endregion

    /// <summary>
    /// Replaced by a reference to one of the two lists above on every FixedUpdate that reaches the
    /// speed stage; doPixelWalk uses it for horizontal steps and doPixelWalk8dir for both axes.
    /// </summary>
    string[] ColSolidAndEnemy = new string[1];

    /// <summary>
    /// Reads onDash as this step's dash stage left it, so a dash that ends in a step stops ignoring
    /// enemies in that same step's movement.
    /// </summary>
    void UpdateColType()
    {
        if (IsOnDash())
        {
            ColSolidAndEnemy = ColSolidAndEnemyDash; //not collide with enemy
            return;
        }

        ColSolidAndEnemy = ColSolidAndEnemyNormal; //collide with enemy
    }

    /// <summary>
    /// Every Check method reads these fields on each call, so new bindings apply from the next
    /// poll, double-tap tracking included.
    /// </summary>
    public void SetControls(PlayerControlsConfig config)
    {
        UpKey = config.Up;
        DownKey = config.Down;
        LeftKey = config.Left;
        RightKey = config.  Right;
        JumpKey = config.Jump;
        DashKey = config.Dash;
        RunKey = config.Run;
    }

    #region Executar Micro Ações

    /// <summary>
    /// onFall is set when the character walks off an edge without jumping and cleared by jumps,
    /// grabs and landing.
    /// </summary>
    [HideInInspector]
    public bool onStomp, onFall;

    [Header("Stair Settings")]
    public float StairSpeedX;
    /// <summary>
    /// Horizontal centre of the ladder taken on entry; while on the ladder x is eased halfway
    /// toward it each step and rounded.
    /// </summary>
    float stairCenterX;

    private bool _Crouched;

    /// <summary>
    /// The setter raises OnCrouch only on a false-to-true change and OnUnCrouch only on
    /// true-to-false; assigning the current value raises nothing. IsCrouched and the FixedUpdate
    /// checks read _Crouched directly.
    /// </summary>
    public bool Crouched
    {
        get { return _Crouched; } set
        {
            if (!_Crouched)
            {
                if (value == true)
                {
                    if (OnCrouch != null)
                        OnCrouch();
                }

            }

            if (_Crouched)
            {
                if (value == false)
                {
                    if (OnUnCrouch != null)
                        OnUnCrouch();
                }
            }
            
            _Crouched = value;
        }
    }

    #endregion

    #region Variaveis Globais
    public bool useXMovement = true;
	/// <summary>
	/// useYMovement picks the whole model: false gives side-view physics where y comes from jumps
	/// and gravity and doPixelWalk handles ground and one-way platforms; true gives free two-axis
	/// movement through doPixelWalk8dir, where grabs, crouching and the fall-speed cap are skipped.
	/// </summary>
	public bool useYMovement = true;
	public bool useGravity = true;
	public bool useJump = true;
	public bool useWalljump = true;
	public bool useDash = true;
	public bool useRun = true;
	public bool useWallSlide = true;
    public bool useGrab = true;
    public bool useCrouch = true;

    #region Move Por Pixel

    /// <summary>
    /// When walking without rising, doPixelWalk pulls the body down as far as
    /// maxSlopeHeightToGround pixels to stay on descending ground; maxSlopeHeightToClimb is how far
    /// a blocked one-pixel step may shift (up, and in doPixelWalk8dir also down or sideways) to get
    /// past an obstacle.
    /// </summary>
    [Header("Slope Walk Settings")]
    public int maxSlopeHeightToGround = 3;
    public int maxSlopeHeightToClimb = 2;
    /// <summary>
    /// Applied to that axis's velocity only when a step needed the largest allowed shift, e.g. a
    /// velocity.x of 2 becomes 1.8.
    /// </summary>
    public float slopeVelocityReductionFactor = 0.9f;
    #endregion

    /// <summary>
    /// When false, four-direction facing stops following input; it is also frozen during any dash.
    /// </summary>
    [HideInInspector]
    public bool CanChangeDirInDash = true;

	/// <summary>
	/// East and west are 1 and -1, the same signs as mx; the diagonal values 3 to 6 come from the
	/// is8Direction branches.
	/// </summary>
	public int FACING_DIR = FACING_EAST;
	public const int FACING_NORTH = 0;
	public const int FACING_EAST = 1;
	public const int FACING_SOUTH = 2;
	public const int FACING_WEST = -1;

    public const int FACING_NORTHWEST = 3; //9
	public const int FACING_NORTHEAST = 4; //3
    public const int FACING_SOUTHEAST = 5; //1
    public const int FACING_SOUTHWEST = 6; //7

    bool onGround;

    bool onDash;
    bool onJump;
    bool onWallJump;
    bool onStair;
    bool onGrab;
    bool onGrabAnimation;
    bool onGrabRope;

    /// <summary>
    /// Measured in pixels per physics step: each FixedUpdate passes it unscaled to a pixel walk, so
    /// a velocity.x of 2 moves two pixels per step.
    /// </summary>
    Vector2 velocity = new Vector2(0, 0);
    Vector2 deltaMovement = new Vector2(0, 0);
    /// <summary>
    /// Set just before each pixel walk in FixedUpdate, so it holds the position at the start of the
    /// latest step; SaveState and RestoreState carry it.
    /// </summary>
    [HideInInspector]
    public Vector3 lastPosition = new Vector3(0, 0, 0);

    DPEntity parent;

    /// <summary>
    /// Sub-pixel remainders shared by MoveBy2 and both pixel walks: each call adds the requested
    /// move, moves the rounded whole pixels and keeps the leftover, between -0.5 and 0.5, for the
    /// next call.
    /// </summary>
    private float _moveX;
    private float _moveY;

    /// <summary>
    /// These and the other factors given to Mathf.Lerp are per-step fractions of the gap to the
    /// target speed, so 0.5 closes half the difference each step.
    /// </summary>
    public float AccelerationX = 0.5f;
    public float AccelerationY = 0.5f;
    public float maxSpeedX = 2;
    public float maxSpeedY = 4;
    public float maxRunSpeedX = 4;
    public float maxRunSpeedY = 4;
    public float crouchSpeedReduction = 0.5f;
    /// <summary>
    /// Not added as a force: velocity.y is lerped toward Gravity by GravityAcceleration each step,
    /// so from rest it goes 0, -0.5, -0.95 with these defaults; in side view a later clamp holds
    /// falls at -maxSpeedY.
    /// </summary>
    public float Gravity = -5;
    public float GravityAcceleration = 0.1f;

    #region Jump Settings

    /// <summary>
    /// Pixels below the body that the ground detector searches when jump is pressed in the air.
    /// </summary>
    [Header("Jump Settings")]
    public int JumpToleranceDistance = 2;
    /// <summary>
    /// Length in seconds of the rising phase; the jump lerp factor falls from 1 to 0 across it.
    /// </summary>
    public float JumpTime = 0.2f;
	public float JumpSpeed = 4;
	public float JumpAirFriction = 1f;
    public bool JumpEnableAscentControl = true;
    /// <summary>
    /// Seconds that onGround survives after doPixelWalk finds nothing solid or one-way one pixel
    /// below, so a jump can still start just after walking off an edge.
    /// </summary>
    public float TempoTolerancia = 0.1f;
    #endregion

    #region Walljump Settings

    /// <summary>
    /// Pixels to each side searched for a wall when jump is pressed in the air while pushing toward
    /// it; the body is then moved up to that far into contact.
    /// </summary>
    [Header("Walljump Settings")]
    public int wallJumpTolerance = 2;
	/// <summary>
	/// wallJumpTime is how long the horizontal push-off lasts; wallJumpSpeedY replaces JumpSpeed as
	/// the rise target while onWallJump is set.
	/// </summary>
	public float wallJumpTime = 0.5f;
	public float wallJumpSpeed = 2;
    public float wallJumpSpeedY = 3;

    #endregion

    #region Dash Settings
    
    /// <summary>
    /// Child DPEntities found under the Hitboxes child in Awake; the ledge and rope detectors are
    /// looked up only when isTopDown is off.
    /// </summary>
    DPEntity groundDetector;
    DPEntity grabDetectorL;
    DPEntity grabDetectorR;
    DPEntity grabDetectorRope;
    /// <summary>
    /// The ledge or rope mass currently held; climbing a rope swaps it along the chain.
    /// </summary>
    DPEntity grabbedEntity;

    /// <summary>
    /// Longest gap, in seconds, between two presses of one direction key for them to count as a
    /// double tap.
    /// </summary>
    [Header("Dash Settings")]
    public float dashDoubleTapTime = 0.1f;
	public float dashTime = 2;
	public float dashMultiplier = 2.5f;

    /// <summary>
    /// Cooldown after a dash ends before another may start.
    /// </summary>
    public float dashWaitTime = 0.5f;

    /// <summary>
    /// With no horizontal input a dash goes against FACING_DIR when this is true and along it when
    /// false.
    /// </summary>
    public bool defaultBackwardDash = true;

    /// <summary>
    /// When false, double taps are still tracked but never start a dash; only the dash key does.
    /// </summary>
    public bool useDoubleTap = true;

    #endregion

    #region Stamina Settings
    /// <summary>
    /// staminaCurrent moves toward staminaMax at staminaRecoverRate per second in Update, and
    /// StaminaCanPerformAction spends it scaled by staminaUsagePerc.
    /// </summary>
    [Header("Stamina Settings")]

    public float staminaCurrent = 1;
    public float staminaMax = 1;
    public float staminaRecoverRate = 1;
    public float staminaUsagePerc = 1;
    public float staminaJumpLost;
    /// <summary>
    /// staminaDashLost is charged once per dash and staminaGrabLost per second of hanging from a
    /// ledge.
    /// </summary>
    public float staminaDashLost = 0.2f;
    public float staminaGrabLost = 0.01f;

    #endregion

    #region Wall Slide Settings

    /// <summary>
    /// SlideAceleration is the lerp factor on an axis with no input, so it sets how fast the
    /// character coasts to a stop; SlideReduction scales downward speed on each step of a wall
    /// slide.
    /// </summary>
    [Header("Wall Slide Settings")]
    public float SlideAceleration = 1;
    public float SlideReduction = 0.5f;

    #endregion

    #region Stairs Settings

    public float StairSpeedY = 1;

    #endregion

    #region Grab Setting

    [Header("Grab Setting")]
    public float GrabUpTime = 0.01f;
    /// <summary>
    /// Added to the held rope mass's extraForce on each step horizontal input is held.
    /// </summary>
    public float GrabSwingForce = 80f;
    /// <summary>
    /// When true a rope is caught on contact; when false up must be held.
    /// </summary>
    public bool AutoGrabRope = true;
    /// <summary>
    /// Minimum delay between moves along the rope chain.
    /// </summary>
    public float grabRopeUpDownTime = 0.1f;
    /// <summary>
    /// Both flags close a short window that Invoke of UpdateGrabRopeUpDown and UpdateGrabRope
    /// reopens.
    /// </summary>
    bool canGrabRopeUpDown = true;
    bool CanGrabRope = true;

    #endregion
 
    #region Grid Movement
    /// <summary>
    /// With GridSizeX this sets step time: tGrid grows by GridMoveSpeed / GridSizeX per second, so
    /// with 60 and 24 every step, vertical ones included, takes 0.4 s.
    /// </summary>
    [Header("Movimento Grid")]
    public float GridMoveSpeed = 60f;

    [Header("Tamanho do Grid")]
    public float GridSizeX = 24f;
    public float GridSizeY = 12f;

    /// <summary>
    /// In Zelda-style facing, speed on the axis across the locked direction is multiplied by this.
    /// </summary>
    public float ZeldaVelocityReduction = 0.5f;

    /// <summary>
    /// Slows diagonal grid steps by 0.7071 when diagonals are allowed.
    /// </summary>
    public bool GridCorrectDiagonalSpeed = true;

    #region Apenas Variaveis Globais
    /// <summary>
    /// Grid step state shared by GridInput and the GridMove coroutine: the chosen direction, the
    /// endpoints and the progress tGrid from 0 to 1.
    /// </summary>
    Vector2 inputGrid;
	bool isGridMoving;

	Vector3 startPositionGrid;
	Vector3 endPositionGrid;

	float tGrid;
	float factorGrid;
    #endregion
    #endregion

    #region After Loop

    #region Outras Variaveis

    /// <summary>
    /// When true, facing follows the combined x and y input, diagonals included.
    /// </summary>
    [Header("Facing Dir em 8 direcoes")]
    public bool is8Direction;

    /// <summary>
    /// These scale only the walking targets; run speed ignores them.
    /// </summary>
    public float SpeedXMult = 1;
    public float SpeedYMult = 1;
    #region Zelda Facing
    [Header("Estilo de Facing Dir de Zelda")]
    public bool ZeldaStyleFacingDir = false;
    /// <summary>
    /// Holds the first direction held: 0 none, 1 down, 2 up, 3 left, 4 right, kept until that key
    /// is released; Update maintains it and the Zelda-style code reads it.
    /// </summary>
    int estadoDirecao = 0;
    #endregion

    #region Grid Diagonal Movement
    /// <summary>
    /// Without diagonals a grid step keeps only one axis.
    /// </summary>
    [Header("Permite o movimento em diagonal")]
    public bool GridAllowDiagonals = false;
    #endregion

    #region Grid Movement

    /// <summary>
    /// True during GridRotate so that held keys don't make IsGridMoving report movement.
    /// </summary>
    bool isGridRotating = false;
    #endregion
    #region Integrando com Botões
    /// <summary>
    /// Soltou is set when jump is released and cleared when a jump starts or the character lands;
    /// while set, a held jump key counts as a fresh press. PressionouRunning follows the run key
    /// from press to release, and isRunning is what the speed stage reads.
    /// </summary>
    bool Soltou;
	bool PressionouRunning;
	bool isRunning;
    #endregion

    #region Integrando com Dual ou Lock
    /// <summary>
    /// Nesting counters: Trava and Bloqueio turn on with the first lock and off when the count
    /// returns to zero. Both make the jump, run, dash and double-tap checks return false; Trava
    /// also makes FixedUpdate return at once, while Bloqueio only zeroes mx and my and keeps
    /// physics running.
    /// </summary>
    int NumTraves;
    [HideInInspector]
    public bool Trava;
    [HideInInspector]
    public bool Bloqueio;
    int NumBlocks;
    #endregion

    #region Knockback
    /// <summary>
    /// knockbackTimer counts down in FixedUpdate; while positive, velocity is overwritten each step
    /// with the forces chosen by the last DoKnockback call.
    /// </summary>
    bool knockbackFromLeft = true;
    [Header("Knockback")]
    public Vector2 knockbackForce = new Vector2(3f, 2f);
    public float knockbackTime = 0.2f;
    float knockbackTimer = 0f;

    private float knockbackForceX = 3f;
    private float knockbackForceY = 2f;
    #endregion

    #endregion
    #endregion

    #region Inputs Externos
    /// <summary>
    /// ExternalInputHorizontal is added to the key-based mx; ExternalJump at 1 counts as holding
    /// jump and ExternalJumpUp at 1 as releasing it.
    /// </summary>
    public int ExternalInputHorizontal;
    public int ExternalJump;

    /// <summary>
    /// The running resetJumpCO, kept so ResetJump can stop it before starting another.
    /// </summary>
    IEnumerator resetJumpCo;
    public int ExternalJumpUp;
    #endregion
    #endregion

    #region Grid Movement
    /// <summary>
    /// Rotates input 45 degrees counter-clockwise before use: right alone becomes up-right, up
    /// alone becomes up-left, and right plus up becomes straight up.
    /// </summary>
    [Header("Realiza o movimento em diagonal")]
    public bool IsDiagonalMovement = false;

	/// <summary>
	/// Reports only whether a grid step or rotation is running, unlike IsGridMoving, which also
	/// counts held keys.
	/// </summary>
	public bool IsGridMoving2()
	{
        return isGridMoving;
	}

    /// <summary>
    /// True while any direction key is held, unless GridRotate is running, or while a step is in
    /// progress; the keys are read directly, so Trava and Bloqueio don't hide them.
    /// </summary>
    public bool IsGridMoving()
    {
        if (CheckRightKey() || CheckLeftKey() || CheckUpKey() || CheckDownKey())
        {
            if (isGridRotating)
                return false;

            return true;
        }


        if (isGridMoving)
            return true;

        return false;
    }



	/// <summary>
	/// Turns to finaldir and marks the controller busy for 0.1 s, which makes GridInput ignore
	/// input for that time.
	/// </summary>
	public IEnumerator GridRotate(int finaldir)
	{
		isGridMoving = true;
        isGridRotating = true;
        FACING_DIR = finaldir;
		yield return new WaitForSeconds(0.1f);
		isGridMoving = false;
        isGridRotating = false;
    }


	/// <summary>
	/// Runs once per frame, not per physics step: it moves the transform from start to end over
	/// time, rounding each frame's position to whole units, then lands exactly on endPositionGrid
	/// and raises OnGridMoveEnd.
	/// </summary>
	public IEnumerator GridMove(Transform transform)
	{
		isGridMoving = true;

		startPositionGrid = transform.position;
		tGrid = 0f;

        // inputGrid already holds FixedUpdate's diagonal mapping and was checked for walls, so the
        // step goes exactly there.
		endPositionGrid = new Vector3(startPositionGrid.x + System.Math.Sign(inputGrid.x) * GridSizeX, startPositionGrid.y + System.Math.Sign(inputGrid.y) * GridSizeY, startPositionGrid.z);

		if (OnGridMoveStart != null)
			OnGridMoveStart(FACING_DIR);

		// Diagonal steps advance tGrid at 0.7071 times the rate, so with the defaults a diagonal
		// step takes about 0.57 s instead of 0.4 s.
		if (GridAllowDiagonals && GridCorrectDiagonalSpeed && inputGrid.x != 0 && inputGrid.y != 0)
			factorGrid = 0.7071f;
		else
			factorGrid = 1f;

		while (tGrid < 1f)
		{
			// tGrid can pass 1 on the last frame; Vector3.Lerp clamps it and the loop then exits.
			tGrid += Time.deltaTime * (GridMoveSpeed / GridSizeX) * factorGrid;

			Vector3 p = Vector3.Lerp(startPositionGrid, endPositionGrid, tGrid);
			p.x = Mathf.Round(p.x);
			p.y = Mathf.Round(p.y);

            transform.position = p;

			if (OnGridMoving != null)
				OnGridMoving(FACING_DIR);

			yield return null;
		}
        transform.position = endPositionGrid;

        transform.position = new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), Mathf.RoundToInt(transform.position.z));
		if (OnGridMoveEnd != null)
			OnGridMoveEnd(FACING_DIR);

		isGridMoving = false;
	}


	/// <summary>
	/// Example: three calls of 0.3 move 0, then 1 (leftover -0.4), then 0, so fractional moves add
	/// up to whole pixels.
	/// </summary>
	void MoveBy2(float x, float y)
	{
        _moveX += x;
        _moveY += y;

        x = Mathf.RoundToInt(_moveX);
        y = Mathf.RoundToInt(_moveY);

        _moveX -= x;
        _moveY -= y;

        transform.Translate(x, y, 0);
	}
    

	/// <summary>
	/// Called from FixedUpdate with the step's direction input; it picks the axis and facing, then
	/// starts GridMove only if the destination cell is free.
	/// </summary>
	void GridInput(int mx, int my)
	{
		// While a step runs, new input is ignored unless Trava is set.
		if (isGridMoving && !Trava)
			return;

		// With no input nothing changes, so facing stays as it was.
		if (mx == 0 && my == 0)
			return;

		inputGrid = new Vector2(mx, my);


		// Ties keep the vertical axis, so pressing right and up together gives a straight up step.
		if (!GridAllowDiagonals)
		{
			if (Mathf.Abs(inputGrid.x) > Mathf.Abs(inputGrid.y))
				inputGrid.y = 0;
			else
				inputGrid.x = 0;
		}


        int finaldir = FACING_EAST;

        // Zelda style faces the first-held direction tracked by Update, keeping the current facing
        // when none is held.
        if (ZeldaStyleFacingDir)
        {
            if (estadoDirecao == 0)
                finaldir = FACING_DIR;
            if (estadoDirecao == 1)
                finaldir = FACING_SOUTH;
            if (estadoDirecao == 2)
                finaldir = FACING_NORTH;
            if (estadoDirecao == 3)
                finaldir = FACING_WEST;
            if (estadoDirecao == 4)
                finaldir = FACING_EAST;
        }
        else
        if (is8Direction)
        {
            if (inputGrid.x > 0 && inputGrid.y == 0)
                finaldir = FACING_EAST;

            if (inputGrid.x < 0 && inputGrid.y == 0)
                finaldir = FACING_WEST;

            if (inputGrid.x > 0 && inputGrid.y > 0)
                finaldir = FACING_NORTHEAST;

            if (inputGrid.x > 0 && inputGrid.y < 0)
                finaldir = FACING_SOUTHEAST;

            if (inputGrid.x == 0 && inputGrid.y > 0)
                finaldir = FACING_NORTH;

            if (inputGrid.x == 0 && inputGrid.y < 0)
                finaldir = FACING_SOUTH;

            if (inputGrid.x < 0 && inputGrid.y > 0)
                finaldir = FACING_NORTHWEST;

            if (inputGrid.x < 0 && inputGrid.y < 0)
                finaldir = FACING_SOUTHWEST;
        }
        else
        {
            // A diagonal that reaches here matches no case, so finaldir keeps its FACING_EAST
            // start.
            if (inputGrid.x > 0 && Mathf.Abs(inputGrid.y) < 0.1f)
                finaldir = FACING_EAST;
            if (inputGrid.x < 0 && Mathf.Abs(inputGrid.y) < 0.1f)
                finaldir = FACING_WEST;
            if (inputGrid.y > 0 && Mathf.Abs(inputGrid.x) < 0.1f)
                finaldir = FACING_NORTH;
            if (inputGrid.y < 0 && Mathf.Abs(inputGrid.x) < 0.1f)
                finaldir = FACING_SOUTH;
        }

            // Facing changes even when the step below turns out blocked, so pressing into a wall
            // still turns the character.
            FACING_DIR = finaldir;

        // Tests the whole destination, one GridSizeX or GridSizeY away, against "level"; a hit
        // cancels the step.
        if (parent.Collide("level", parent.x + inputGrid.x * GridSizeX, parent.y + inputGrid.y * GridSizeY).IsNull() == false)
		{
			return;
		}
		else
		{
            if (inputGrid != Vector2.zero)
                StartCoroutine(GridMove(transform));
		}
	}

	#endregion
	/// <summary>
	/// Registers the Messenger lock messages, caches the DPEntity and its detectors, and hooks the
	/// ground detector's vertical collision to MoveCollideY, which the jump tolerance probe relies
	/// on. Ledge grab events drive the stamina drain; rope grabs raise OnGrabRope instead and drain
	/// nothing.
	/// </summary>
	void Awake()
	{
		Messenger.AddListener<bool>("TravaControle", TravaControle);
		Messenger.AddListener<bool>("DestravaControle", DestravaControle);
		Messenger.AddListener("BloqueiaControle", BloqueiaControle);
		Messenger.AddListener("DesbloqueiaControle", DesbloqueiaControle);

		parent = GetComponent<DPEntity>();

		groundDetector = transform.Find("Hitboxes/GroundDetector").GetComponent<DPEntity>();
        groundDetector.onMoveCollideY += MoveCollideY;

        if (!isTopDown)
        {
            grabDetectorL = transform.Find("Hitboxes/GrabHitBoxL").GetComponent<DPEntity>();
            grabDetectorR = transform.Find("Hitboxes/GrabHitBoxR").GetComponent<DPEntity>();
            grabDetectorRope = transform.Find("Hitboxes/GrabRopeHitBox").GetComponent<DPEntity>();
        }

        OnGrab += new OnPlayerAction2(LoseStaminaOnGrab);
        OnGrabDown += new OnPlayerAction2(StopLoseStaminaOnGrab);
        OnGrabEndUp += new OnPlayerAction2(StopLoseStaminaOnGrab);
    }

    /// <summary>
    /// Stops any drain still running so a ledge grab always has a single grabLostStamina running.
    /// </summary>
    private void LoseStaminaOnGrab(int dir)
    {
        if (grabRoutine != null)
        {
            StopCoroutine(grabRoutine);
            grabRoutine = null;
        }

        grabRoutine = grabLostStamina();
        StartCoroutine(grabRoutine);
    }

    private void StopLoseStaminaOnGrab(int dir)
    {
        if (grabRoutine != null)
        {
            StopCoroutine(grabRoutine);
            grabRoutine = null;
        }
    }

    IEnumerator grabRoutine;
    bool endGrabOutOfStamina = false;

    /// <summary>
    /// Charges staminaGrabLost * deltaTime per frame; the first charge it can't afford sets
    /// endGrabOutOfStamina and ends the loop, and FixedUpdate's ledge branch then lets go. The flag
    /// is recomputed on the first frame of the next grab's drain.
    /// </summary>
    IEnumerator grabLostStamina()
    {
        while (true)
        {
            endGrabOutOfStamina = !StaminaCanPerformAction(staminaGrabLost * Time.deltaTime);
            if (endGrabOutOfStamina)
                yield break;

            yield return null;
        }
    }


    public bool OnJump
    {
        get { return onJump; }
    }
    public bool OnGround
    {
        get { return onGround; }
    }



    #region Move Por Pixel
    /// <summary>
    /// Reused list for one-way platform candidates, cleared before each query.
    /// </summary>
    private List<DPEntity> _array = new List<DPEntity>();

    /// <summary>
    /// Free two-axis pixel walk: all of x moves first, one pixel at a time, then all of y. A
    /// blocked horizontal pixel is retried shifted up 0 to maxSlopeHeightToClimb pixels, then down;
    /// a blocked vertical pixel is retried shifted right, then left, so the body slides around
    /// corners. Both axes test against ColSolidAndEnemy.
    /// </summary>
    void doPixelWalk8dir(float newvelx , float newvely)
    {
          //  -------------------this part happens inside of our 60Hz loop----------------------------;
        deltaMovement.x = newvelx;
        deltaMovement.y = newvely;

        _moveX += deltaMovement.x;
        _moveY += deltaMovement.y;

        deltaMovement.x = Mathf.Round(_moveX);
        deltaMovement.y = Mathf.Round(_moveY);

        _moveX -= deltaMovement.x;
        _moveY -= deltaMovement.y;


        //first move all only in X direction
        float newXMove = deltaMovement.x;

        while (newXMove != 0f) //X MOVE!
        {
            bool met = false;
            // Probes one pixel ahead in the direction of velocity.x; since deltaMovement was
            // rounded, newXMove is a whole number and each pass moves exactly one pixel.
            if (parent.CollideTypes(ColSolidAndEnemy, parent.x + Tools.sign(velocity.x), parent.y).IsNull()) //area at 1 pixel further
            {
                    float moveX = Mathf.Abs(newXMove) >= 1f ? Tools.sign(newXMove) : newXMove % 1f;
                    parent.x += moveX;
                    
                    newXMove -= moveX;
                    met = true;
            }

            if (!met) //we met a slope! let's climb ;)
            {
                for (int i = 0; i <= maxSlopeHeightToClimb; ++i) //levels 0 (pixel),1,2,3
                {
                    if (parent.CollideTypes(ColSolidAndEnemy, parent.x + Tools.sign(velocity.x), parent.y + i).IsNull()) //area at 1 pixel further, 1 pixel higher , 2 pixel higher , 3 pixel higher
                    {
                        float moveX = Mathf.Abs(newXMove) >= 1f ? Tools.sign(newXMove) : newXMove % 1f;
                        parent.x += moveX;

                        parent.y += i; //we climb slope then!!

                        newXMove -= moveX;

                        if (i == maxSlopeHeightToClimb)
                        {
                            velocity.x = slopeVelocityReductionFactor * velocity.x;
                        }

                        // At the largest shift a second pixel of movement is consumed, e.g.
                        // newXMove 3 drops to 1 after one pixel of travel, so steep steps slow the
                        // walk.
                        if (i == maxSlopeHeightToClimb && Mathf.Abs(newXMove) > Mathf.Abs(moveX))
                        {
                            newXMove -= moveX;
                        }

                        met = true;
                        break;
                    }
                }
            }

            if (!met) //we met a slope! let's climb ;)
            {
                for (int i = 0; i <= maxSlopeHeightToClimb; ++i) //levels 0 (pixel),1,2,3
                {
                    if (parent.CollideTypes(ColSolidAndEnemy, parent.x + Tools.sign(velocity.x), parent.y - i).IsNull()) //area at 1 pixel further, 1 pixel higher , 2 pixel higher , 3 pixel higher
                    {
                        float moveX = Mathf.Abs(newXMove) >= 1f ? Tools.sign(newXMove) : newXMove % 1f;
                        parent.x += moveX;

                        parent.y -= i; //we climb slope then!!

                        newXMove -= moveX;

                        if (i == maxSlopeHeightToClimb)
                        {
                            velocity.x = slopeVelocityReductionFactor * velocity.x;
                        }

                        if (i == maxSlopeHeightToClimb && Mathf.Abs(newXMove) > Mathf.Abs(moveX))
                        {
                            newXMove -= moveX;
                        }

                        met = true;
                        break;
                    }
                }
            }

            // Every shift was blocked: horizontal speed is zeroed and the rest of the x move
            // dropped.
            if (!met)
            {
                velocity.x = 0;
                break; //ok we are smashed the wall
            }
        } //end of x move!


        //now the Y!
        float newYMove = deltaMovement.y;
                // The vertical pass mirrors the horizontal one, with the retries shifting x
                // instead of y; at the largest shift velocity.y is scaled and an extra pixel
                // consumed.
                while (newYMove != 0f) //Y MOVE!
                { 
                    
                    bool met = false;
                    if (parent.CollideTypes(ColSolidAndEnemy, parent.x, parent.y + Tools.sign(velocity.y)).IsNull()) //area at 1 pixel further
                        {
                            float moveY = Mathf.Abs(newYMove) >= 1f ? Tools.sign(newYMove) : newYMove % 1f;
                            parent.y += moveY;

                            newYMove -= moveY;
                            met = true;
                        }


                    if (!met) //we met a slope!
                    {
                        for (int i = 0; i <= maxSlopeHeightToClimb; ++i) //levels 0 (pixel),1,2,3
                        {
                        if (parent.CollideTypes(ColSolidAndEnemy, parent.x + i, parent.y + Tools.sign(velocity.y)).IsNull()) //area at 1 pixel further, 1 pixel higher , 2 pixel higher , 3 pixel higher
                        {
                            float moveY = Mathf.Abs(newYMove) >= 1f ? Tools.sign(newYMove) : newYMove % 1f;
                            parent.y += moveY;

                            parent.x += i; //we climb slope then!!

                            newYMove -= moveY;

                            if (i == maxSlopeHeightToClimb)
                            {
                                velocity.y = slopeVelocityReductionFactor * velocity.y;
                            }

                            if (i == maxSlopeHeightToClimb && Mathf.Abs(newYMove) > Mathf.Abs(moveY))
                            {
                                newYMove -= moveY;
                            }

                            met = true;
                            break;
                            }
                        }
                    }

                if (!met) //we met a slope!
                {
                    for (int i = 0; i <= maxSlopeHeightToClimb; ++i) //levels 0 (pixel),1,2,3
                    {
                        if (parent.CollideTypes(ColSolidAndEnemy, parent.x - i, parent.y + Tools.sign(velocity.y)).IsNull()) //area at 1 pixel further, 1 pixel higher , 2 pixel higher , 3 pixel higher
                        {
                            float moveY = Mathf.Abs(newYMove) >= 1f ? Tools.sign(newYMove) : newYMove % 1f;
                            parent.y += moveY;

                            parent.x -= i; //we climb slope then!!

                            newYMove -= moveY;

                            if (i == maxSlopeHeightToClimb)
                            {
                                velocity.y = slopeVelocityReductionFactor * velocity.y;
                            }

                            if (i == maxSlopeHeightToClimb && Mathf.Abs(newYMove) > Mathf.Abs(moveY))
                            {
                                newYMove -= moveY;
                            }

                            met = true;
                            break;
                        }
                    }
                }

                if (!met)
                        {
                            velocity.y = 0;
                            break; //ok we are smashed the wall
                        }
                } //end of Ymove!


        ////////////////// end move per pixel


        deltaMovement.x = deltaMovement.y = 0;
    }

    /// <summary>
    /// Side-view pixel walk: x moves pixel by pixel against ColSolidAndEnemy with step-up retries
    /// only, hugging descending ground on the way; y moves against one-way platforms and "level"
    /// only and keeps onGround, OnHitGround and the edge tolerance timer up to date.
    /// </summary>
    void doPixelWalk(float newvelx, float newvely)
    {
        //  -------------------this part happens inside of our 60Hz loop----------------------------;
        deltaMovement.x = newvelx;
        deltaMovement.y = newvely;

        _moveX += deltaMovement.x;
        _moveY += deltaMovement.y;

        deltaMovement.x = Mathf.Round(_moveX);
        deltaMovement.y = Mathf.Round(_moveY);

        _moveX -= deltaMovement.x;
        _moveY -= deltaMovement.y;


        //first move all only in X direction
        float newXMove = deltaMovement.x;

        while (newXMove != 0f) //X MOVE!
        {
            bool met = false;
            if (parent.CollideTypes(ColSolidAndEnemy, parent.x + Tools.sign(velocity.x), parent.y).IsNull()) //area at 1 pixel further
            {
                {
                    float moveX = Mathf.Abs(newXMove) >= 1f ? Tools.sign(newXMove) : newXMove % 1f;
                    parent.x += moveX;

                    //SLOPE CHECK DOWN //extra speeck slope detection to keep sprites linked with the 'floor'
                    int checkMaxExtraHeight = maxSlopeHeightToGround;

                    // Runs only when not rising and solid lies maxSlopeHeightToGround below.
                    // Example with 3, solid three pixels below and free at one and two: i=3 is
                    // blocked, i=2 is free so y drops 2, then i=1 and i=0 test from the new height
                    // and stay, leaving the body resting on the ground.
                    if (velocity.y <= 0 && parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - checkMaxExtraHeight).IsNull() == false)
                    {
                        for (int i = maxSlopeHeightToGround; i >= 0; --i)
                        {
                            if (parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - i).IsNull())
                            {
                                parent.y -= i;
                            }
                        }
                    }

                    newXMove -= moveX;
                    met = true;
                }
            }

            if (!met) //we met a slope! let's climb ;)
            {
                for (int i = 0; i <= maxSlopeHeightToClimb; ++i) //levels 0 (pixel),1,2,3
                {
                    if (parent.CollideTypes(ColSolidAndEnemy, parent.x + Tools.sign(velocity.x), parent.y + i).IsNull()) //area at 1 pixel further, 1 pixel higher , 2 pixel higher , 3 pixel higher
                    {
                        float moveX = Mathf.Abs(newXMove) >= 1f ? Tools.sign(newXMove) : newXMove % 1f;
                        parent.x += moveX;

                        parent.y += i; //we climb slope then!!

                        newXMove -= moveX;

                        if (i == maxSlopeHeightToClimb)
                        {
                            velocity.x = slopeVelocityReductionFactor * velocity.x;
                        }

                        if (i == maxSlopeHeightToClimb && Mathf.Abs(newXMove) > Mathf.Abs(moveX))
                        {
                            newXMove -= moveX;
                        }

                        met = true;
                        break;
                    }
                }
            }

            if (!met)
            {
                velocity.x = 0;
                break; //ok we are smashed the wall
            }
        } //end of x move!


        //now the Y!
        float newYMove = deltaMovement.y;
        while (newYMove != 0f) //Y MOVE!
        {            
            bool met = false;

            //do treat one way colliders
            if (newYMove <= 0) //check one way platform
            {
                // Moving down onto a one-way platform counts as landing only when it overlaps one
                // pixel below but not at the current position, so the body can rise through from
                // beneath and lands on the top edge.
                _array.Clear();
                var group = _array;
                parent.CollideTypesInto(collisionTypesOneWayPlatform, parent.x, parent.y - 1, group);
                foreach (var e in group)
                {
                    if (parent.CollideWith(e, parent.x, parent.y - 1).IsNull() == false && parent.CollideWith(e, parent.x, parent.y).IsNull())
                    {
                        met = true;
                    }
                }

            }

            /////////// end of one way platform!!

            //check here again to avoid non step
            if (met)
            {
                // OnHitGround is raised only on the change into onGround.
                if (!onGround)
                    if (OnHitGround != null)
                        OnHitGround();
                onGround = true;
                velocity.y = 0;
                break;
            }


            // Tests only "level" here; rising into it clears JumpCanAscent to end the jump, and
            // contact while not rising (velocity.y at or below 0) counts as landing.
            if (parent.CollideTypes(collisionTypesSolid, parent.x, parent.y + Tools.sign(velocity.y)).IsNull()) //area at 1 pixel further
            {
                float moveY = Mathf.Abs(newYMove) >= 1f ? Tools.sign(newYMove) : newYMove % 1f;
                parent.y += moveY;
                if (Tools.sign(newYMove) > 0)
                {
                    // We moved something vertically, so we're not on a ground anymore
                    onGround = false;
                }

                newYMove -= moveY;
            }
            else
            {
                if (velocity.y <= 0)
                {
                    if (!onGround)
                        if (OnHitGround != null)
                            OnHitGround();
                    onGround = true;
                }
                if (velocity.y > 0)
                {
                    JumpCanAscent = false;
                }
                velocity.y = 0;
                break;
            }
        } //end of Ymove!

        // Edge tolerance: the first step with nothing below starts TimerTolerancia, and onGround
        // is cleared only once it passes TempoTolerancia; with 0.1 and a 0.02 s fixed step that is
        // about six steps later. Any support below resets the timer.
        if (parent.CollideTypes(collisionTypesSolidPlusOneWay, parent.x, parent.y - 1).IsNull())
        {
            if (!AtivaTolerancia)
            {
                AtivaTolerancia = true;
                TimerTolerancia = 0;
            }
            else
            {
                TimerTolerancia += Time.deltaTime;
                if (TimerTolerancia > TempoTolerancia)
                {
                    onGround = false;
                    AtivaTolerancia = false;
                    TimerTolerancia = 0;
                }
            }
        }else
        {
            TimerTolerancia = 0;
        }


        ////////////////// end move per pixel


        deltaMovement.x = deltaMovement.y = 0;
    }
    #endregion

    #region Timing the input name

    bool AtivaTolerancia;
    float TimerTolerancia;
    /// <summary>
    /// Side of the wall that was pushed off, -1 left or 1 right; the push-off lerps velocity.x
    /// toward -walljumpDir * wallJumpSpeed.
    /// </summary>
    int walljumpDir;


    float wallJumpTimer;

    bool walljumpCanAscent;




    #endregion

    #region Timing Variaveis
    /// <summary>
    /// JumpCanAscent allows the rise, JumpAddImpulse stays true while jump is held during the rise,
    /// and JumpTimer measures the rise against JumpTime.
    /// </summary>
    float JumpTimer;
	bool JumpCanAscent;
	bool JumpAddImpulse;
    /// <summary>
    /// Key states from the previous FixedUpdate, used to turn held keys into one-step presses; the
    /// up and down ones are only recorded.
    /// </summary>
    bool HitJumpButton;
    bool HitDashButton;
    bool HitUpButton;
    bool HitDownButton;
    


    /// <summary>
    /// Walking off an edge counts as one jump used, so with MaxJumps 1 a fall allows no air jump,
    /// while MaxJumps 2 allows one after either a fall or a ground jump.
    /// </summary>
    int currentJump;
	public int MaxJumps = 1;

    float dashTimer;
    bool isAirDash;

    float dashWaitTimer;
    /// <summary>
    /// Horizontal dash direction chosen at dash start; 0 means none.
    /// </summary>
    int dashDirection;

    #endregion

    /// <summary>
    /// Unknown FACING_DIR values give Vector3.zero; diagonals come back normalized, about 0.707 per
    /// axis.
    /// </summary>
    public Vector3 DirectionToVector()
    {
        if (FACING_DIR == FACING_NORTH)
        {
            return Vector3.up;
        }

        if (FACING_DIR == FACING_EAST)
        {
            return Vector3.right;
        }

        if (FACING_DIR == FACING_SOUTH)
        {
            return Vector3.down;
        }

        if (FACING_DIR == FACING_WEST)
        {
            return Vector3.left;
        }

        if (FACING_DIR == FACING_NORTHEAST)
        {
            return (Vector3.up + Vector3.right).normalized;
        }

        if (FACING_DIR == FACING_NORTHWEST)
        {
            return (Vector3.up + Vector3.left).normalized;
        }

        if (FACING_DIR == FACING_SOUTHEAST)
        {
            return (Vector3.down + Vector3.right).normalized;
        }

        if (FACING_DIR == FACING_SOUTHWEST)
        {
            return (Vector3.down + Vector3.left).normalized;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// The jump, run and dash checks return false under Trava or Bloqueio; the direction checks
    /// further down are never gated, since FixedUpdate zeroes mx and my itself and Update keeps
    /// tracking direction state during a lock.
    /// </summary>
    bool CheckJumpKeyDown()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKeyDown(JumpKey);
	}

	bool CheckJumpKey()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKey(JumpKey) || ExternalJump == 1;
	}

	bool CheckJumpKeyUp()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKeyUp(JumpKey) || ExternalJumpUp == 1;
	}

	bool CheckRunKeyDown()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKeyDown(RunKey);
	}

	bool CheckRunKey()
    {
		if (Trava || Bloqueio)
			return false;
        return cInput.GetKey(RunKey);
	}

	bool CheckRunKeyUp()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKeyUp(RunKey);
	}

	bool CheckDashKeyDown()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKeyDown(DashKey);
	}

	bool CheckDashKey()    
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKey(DashKey);
	}

	bool CheckDashKeyUp()
    {
		if (Trava || Bloqueio)
			return false;

        return cInput.GetKeyUp(DashKey);
	}

	bool CheckUpKeyDown()
	{
        return cInput.GetKeyDown(UpKey);
	}

	bool CheckUpKey()
	{
        return cInput.GetKey(UpKey);
	}

	bool CheckUpKeyUp()
	{
        return cInput.GetKeyUp(UpKey);
	}

	bool CheckDownKeyDown()
	{
        return cInput.GetKeyDown(DownKey);
	}

	bool CheckDownKey()
    {
        return cInput.GetKey(DownKey);
	}

	bool CheckDownKeyUp()
    {
        return cInput.GetKeyUp(DownKey);
	}

	bool CheckLeftKeyDown()
	{
        return cInput.GetKeyDown(LeftKey);
	}

	bool CheckLeftKey()
	{
        return cInput.GetKey(LeftKey);
	}

	bool CheckLeftKeyUp()
	{
        return cInput.GetKeyUp(LeftKey);
	}

	bool CheckRightKeyDown()
    {
        return cInput.GetKeyDown(RightKey);
	}

	bool CheckRightKey()
    {
        return cInput.GetKey(RightKey);
	}

	bool CheckRightKeyUp()
    {
        return cInput.GetKeyUp(RightKey);
	}

	/// <summary>
	/// One press time and latched flag per direction; Update polls them in the order left, right,
	/// up, down. The start at -10000 keeps a first press from counting as a double tap.
	/// </summary>
	float lastPressedTime = -10000f;
	bool tapped = false;

	float lastPressedTime2 = -10000f;
	bool tapped2 = false;

	float lastPressedTime3 = -10000f;
	bool tapped3 = false;

	float lastPressedTime4 = -10000f;
	bool tapped4 = false;



	/// <summary>
	/// A press within dashDoubleTapTime of the previous press latches tapped, which stays true
	/// until the dash stage clears every flag. The left and right trackers time with unscaledTime,
	/// the up and down ones with Time.time.
	/// </summary>
	bool CheckDoubleTap(string key)
    {
		if (Bloqueio || Trava)
			return false;

        if (cInput.GetKeyDown(key))
        {
            if (Time.unscaledTime - lastPressedTime < dashDoubleTapTime)
            {
                lastPressedTime = Time.unscaledTime;
                tapped = true;
            }
            else
            {
                lastPressedTime = Time.unscaledTime;
            }
        }

        cInput.GetKeyUp(key);

        return tapped;
	}

	bool CheckDoubleTap2(string key)
	{
		if (Bloqueio || Trava)
			return false;

        if (cInput.GetKeyDown(key))
        {
            if (Time.unscaledTime - lastPressedTime2 < dashDoubleTapTime)
            {
                lastPressedTime2 = Time.unscaledTime;
                tapped2 = true;
            }
            else
            {
                lastPressedTime2 = Time.unscaledTime;
            }
        }

        cInput.GetKeyUp(key);

        return tapped2;
	}

	bool CheckDoubleTap3(string key)
	{
		if (Bloqueio || Trava)
			return false;

        if (cInput.GetKeyDown(key))
        {
            if (Time.time - lastPressedTime3 < dashDoubleTapTime)
            {
                lastPressedTime3 = Time.time;
                tapped3 = true;
            }
            else
            {
                lastPressedTime3 = Time.time;
            }
        }

        cInput.GetKeyUp(key);

        return tapped3;
	}

	bool CheckDoubleTap4(string key)
	{
		if (Bloqueio || Trava)
			return false;

        if (cInput.GetKeyDown(key))
        {
            if (Time.time - lastPressedTime4 < dashDoubleTapTime)
            {
                lastPressedTime4 = Time.time;
                tapped4 = true;
            }
            else
            {
                lastPressedTime4 = Time.time;
            }
        }

        cInput.GetKeyUp(key);

        return tapped4;
	}


	/// <summary>
	/// Per-frame polling: key-down and key-up edges are latched here into flags that FixedUpdate
	/// consumes on its next step.
	/// </summary>
	void Update()
    {
        RecoverStamina();

		CheckDoubleTap(LeftKey);
		CheckDoubleTap2(RightKey);
		CheckDoubleTap3(UpKey);
		CheckDoubleTap4(DownKey);


		if (CheckJumpKeyUp())
			Soltou = true;


		if (CheckRunKeyDown())
			PressionouRunning = true;

		if (CheckRunKeyUp())
			PressionouRunning = false;
		



		// From 0 the checks run in the order down, up, left, right and the last held wins, so
		// holding down and right gives 4. A held state returns to 0 when its key is released while
		// the opposite key isn't held, or when no direction is held at all.
		if (estadoDirecao == 0)
		{
			if (CheckDownKey())
				estadoDirecao = 1;

			if (CheckUpKey())
				estadoDirecao = 2;

			if (CheckLeftKey())
				estadoDirecao = 3;

			if (CheckRightKey())
				estadoDirecao = 4;

		}
		else if (estadoDirecao == 1)
		{

			// Example: holding down, then up, then releasing down keeps state 1 while up is held,
			// since only the down release is watched here; the check at the end resets it once up
			// is let go.
			if (CheckDownKeyUp())
			{
				if (!CheckUpKey())
					estadoDirecao = 0;
			}

		}
		else if (estadoDirecao == 2)
		{

			if (CheckUpKeyUp())
			{
				if (!CheckDownKey())
					estadoDirecao = 0;
			}
		}
		else if (estadoDirecao == 3)
		{

			if (CheckLeftKeyUp())
			{
				if (!CheckRightKey())
					estadoDirecao = 0;
			}
		}
		else if (estadoDirecao == 4)
		{

			if (CheckRightKeyUp())
			{
				if (!CheckLeftKey())
					estadoDirecao = 0;
			}
		}

		if (!CheckUpKey() && !CheckDownKey() && !CheckLeftKey() && !CheckRightKey())
			estadoDirecao = 0;
    }



	public bool IsRunning()
	{
        return isRunning;
	}

	public void setSoltou(bool val)
	{
		Soltou = val;
	}


	#region Get º Set
	public Vector2 Velocity
    {
        get
        {
            return velocity;
            
        }
        set
        {
            velocity = value;
        }
    }
	public float VelocityX
	{
		get 
		{
            return velocity.x;
		}
		set
		{
            velocity.x = value;
		}
	}
	public float VelocityY
	{
		get
		{
			return velocity.y;
		}
		set
		{
			velocity.y = value;
        }
	}

    public bool IsOnDash()
    {
        return onDash;
    }

	public bool IsOnStair()
	{
        return onStair;
	}

	public bool IsCrouched()
	{
		return _Crouched;
	}

    public bool IsGrabbing()
    {
        return onGrab;
    }

	/// <summary>
	/// Each lock raises NumTraves, and Trava turns on only when the count was zero; reset forces
	/// the count to 1 so one unlock clears it.
	/// </summary>
	public void TravaControle(bool reset = false)
	{
		if (NumTraves == 0)
			Trava = true;

		NumTraves++;


		if(reset)
			NumTraves = 1;
	}


	/// <summary>
	/// Without reset, unlocking more times than locking pushes the count below zero, and Trava then
	/// stays false until the count comes back through zero. With reset it unlocks at once.
	/// </summary>
	public void DestravaControle(bool reset = false)
	{
		NumTraves--;

		if (NumTraves == 0 || reset)
			Trava = false;

        if (reset)
            NumTraves = 0;
    }


	/// <summary>
	/// Same nesting as TravaControle, without a reset option.
	/// </summary>
	public void BloqueiaControle()
	{
		if (NumBlocks == 0)
			Bloqueio = true;

		NumBlocks++;
	}

	public void DesbloqueiaControle()
	{
		NumBlocks--;

		if (NumBlocks == 0)
			Bloqueio = false;
    }
    #endregion




	/// <summary>
	/// The overloads differ only in which of time and forces fall back to knockbackTime and
	/// knockbackForce; from the left means pushed toward negative x.
	/// </summary>
	public void DoKnockback(bool isFromLeft)
	{
		knockbackFromLeft = isFromLeft;
		knockbackTimer = knockbackTime;

		knockbackForceX = knockbackForce.x;
		knockbackForceY = knockbackForce.y;
	}

	public void DoKnockback(bool isFromLeft, float time)
	{
		knockbackFromLeft = isFromLeft;
		knockbackTimer = time;

		knockbackForceX = knockbackForce.x;
		knockbackForceY = knockbackForce.y;
	}

	public void DoKnockback(bool isFromLeft, float time, float forceX)
	{
		knockbackFromLeft = isFromLeft;
		knockbackTimer = time;

		knockbackForceX = forceX;
		knockbackForceY = knockbackForce.y;
	}

	public void DoKnockback(bool isFromLeft, float time, float forceX, float forceY)
	{
		knockbackFromLeft = isFromLeft;
		knockbackTimer = time;

		knockbackForceX = forceX;
		knockbackForceY = forceY;
	}

	void UpdateGrabRope()
	{
        CanGrabRope = true;
	}

    void UpdateGrabRopeUpDown()
    {
        canGrabRopeUpDown = true;
    }

	/// <summary>
	/// Called by Invoke GrabUpTime after a climb starts: puts the body on top of the ledge, at the
	/// ledge's y plus originY and one pixel toward FACING_DIR, and ends the grab as if landed.
	/// </summary>
	void DoGrabAnim()
    {

        if (grabbedEntity.IsNull())
            return;

        onGrabAnimation = false;


		Vector3 p = transform.position;
		p.y = grabbedEntity.transform.position.y + parent.originY;
		p.x += FACING_DIR == FACING_EAST ? 1 : -1;
		transform.position = p;

		onGrab = false;
		onGround = true;
		Soltou = false;

        if (OnGrabEndUp != null)
            OnGrabEndUp(FACING_DIR);
    }


    public event System.Action OnStaminaFailed;
    public event System.Action OnStaminaUsed;
    public event System.Action<float> OnChangeStaminaRecoverRate;
    public event System.Action<float> OnChangeStaminaUsagePerc;
    public event System.Action<float> OnChangeStamina;


    #region Actions
    /// <summary>
    /// Negative values are clamped to 0, and OnChangeStamina also fires with the unchanged current
    /// value.
    /// </summary>
    public void ChangeStaminaRecoverRate(float value)
    {
        staminaRecoverRate = Mathf.Max(value, 0);

        if (OnChangeStaminaRecoverRate != null)
            OnChangeStaminaRecoverRate(staminaRecoverRate);

        if (OnChangeStamina != null)
            OnChangeStamina(staminaCurrent);
    }
    #endregion

    #region Actions
    public void ChangeStaminaUsagePerc(float value)
    {
        staminaUsagePerc = Mathf.Max(value, 0);

        if (OnChangeStaminaUsagePerc != null)
            OnChangeStaminaUsagePerc(staminaUsagePerc);

        if (OnChangeStamina != null)
            OnChangeStamina(staminaCurrent);
    }
    #endregion
    /// <summary>
    /// MoveTowards never overshoots staminaMax, and OnChangeStamina fires only on frames where the
    /// value moved.
    /// </summary>
    void RecoverStamina()
    {
        float oldStamina = staminaCurrent;
        staminaCurrent = Mathf.MoveTowards(staminaCurrent, staminaMax, staminaRecoverRate * Time.deltaTime);

        if(oldStamina != staminaCurrent)
        if (OnChangeStamina != null)
            OnChangeStamina(staminaCurrent);
    }

    /// <summary>
    /// Needs strictly more stamina than x but charges x * staminaUsagePerc: with 0.2 left a 0.2
    /// dash fails, and with a usage of 0.5 a 0.2 charge from 0.3 leaves 0.2. Failure raises
    /// OnStaminaFailed and changes nothing.
    /// </summary>
    public bool StaminaCanPerformAction(float x)
    {
        if(x < staminaCurrent)
        {
            staminaCurrent -= x * staminaUsagePerc;

            if (OnStaminaUsed != null)
                OnStaminaUsed();

            if (OnChangeStamina != null)
                OnChangeStamina(staminaCurrent);

            return true;
        }

        if (OnStaminaFailed != null)
            OnStaminaFailed();

        return false;
    }

    /// <summary>
    /// Restarting the coroutine means only the latest call's onComplete runs.
    /// </summary>
    public void ResetJump(System.Action onComplete = null)
    {
        if (resetJumpCo != null)
            StopCoroutine(resetJumpCo);

        resetJumpCo = resetJumpCO(onComplete);

        StartCoroutine(resetJumpCo);
    }

    /// <summary>
    /// After 0.3 s it clears ExternalJump, holds ExternalJumpUp at 1 for one frame so checks in
    /// that frame see a release, then calls onComplete.
    /// </summary>
    IEnumerator resetJumpCO(System.Action onComplete)
    {
        yield return new WaitForSeconds(0.3F);
        ExternalJump = 0;
        ExternalJumpUp = 1;
        yield return null;
        ExternalJumpUp = 0;

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// One physics step; the stages below run in this order and each reads the velocity the one
    /// before left. Trava returns before everything, grid mode after facing, and grabs before dash
    /// and movement.
    /// </summary>
    void FixedUpdate()
    {
        int mx = 0;
        int my = 0;

        if (CheckLeftKey() )
			mx--;
		if (CheckRightKey() )
			mx++;

		if (CheckUpKey() )
			my++;
		if (CheckDownKey())
			my--;

		// External input adds to the keys, so right held plus an external 1 gives mx 2 and twice
		// the target speed.
		mx += ExternalInputHorizontal;

        if (IsDiagonalMovement)
        {
            if (mx > 0 && my == 0)
                my = 1;
            else if (mx < 0 && my == 0)
                my = -1;
            else if (mx == 0 && my > 0)
                mx = -1;
            else if (mx == 0 && my < 0)
                mx = 1;


            else if (mx > 0 && my > 0)
                mx = 0;
            else if (mx < 0 && my < 0)
                mx = 0;
            else if (mx > 0 && my < 0)
                my = 0;
            else if (mx < 0 && my > 0)
                my = 0;
        }
            

		// Trava stops the whole step, velocity, gravity and movement included; Bloqueio only
		// clears direction, so the character still falls and coasts.
		if (Trava)
		{
			mx = my = 0;
			return;
		}

		if (Bloqueio)
			mx = my = 0;

		// Grid mode handles movement entirely through GridInput and its coroutine.
		if (isTopDown && isTopDownGrid)
		{
			GridInput(mx, my);
			return;
		}
        if (ZeldaStyleFacingDir)
        {
            if (estadoDirecao == 1)
                FACING_DIR = FACING_SOUTH;
            if (estadoDirecao == 2)
                FACING_DIR = FACING_NORTH;
            if (estadoDirecao == 3)
                FACING_DIR = FACING_WEST;
            if (estadoDirecao == 4)
                FACING_DIR = FACING_EAST;
        }
        else
        if (is8Direction)
        {
            if (mx > 0 && my == 0)
                FACING_DIR = FACING_EAST;

            if (mx < 0 && my == 0)
                FACING_DIR = FACING_WEST;

            if (mx > 0 && my > 0)
                FACING_DIR = FACING_NORTHEAST;

            if (mx > 0 && my < 0)
                FACING_DIR = FACING_SOUTHEAST;

            if (mx == 0 && my > 0)
                FACING_DIR = FACING_NORTH;

            if (mx == 0 && my < 0)
                FACING_DIR = FACING_SOUTH;

            if (mx < 0 && my > 0)
                FACING_DIR = FACING_NORTHWEST;

            if (mx < 0 && my < 0)
                FACING_DIR = FACING_SOUTHWEST;
        }
        else
        {
            // Vertical input is assigned last, so up-right faces north; facing is frozen during a
            // dash or while grabbing.
            if (CanChangeDirInDash && !onDash)
            {
                if (useXMovement && !onGrab)
                {
                    if (mx > 0)
                        FACING_DIR = FACING_EAST;

                    if (mx < 0)
                        FACING_DIR = FACING_WEST;


                }

                if (useYMovement && !onGrab)
                {
                    if (my < 0 )
                        FACING_DIR = FACING_SOUTH;

                    if (my > 0)
                        FACING_DIR = FACING_NORTH;
                }
            }
        }


        HitUpButton = CheckUpKey();

        HitDownButton = CheckDownKey();

        // hitJump is true only on the step where the jump key goes from released to held between
        // physics steps; hitDash works the same way.
        bool hitJump = false;
        if (CheckJumpKey())
        {
            hitJump = HitJumpButton == true ? false : true;
        
        } 
        HitJumpButton = CheckJumpKey();

        //testa se pegou para true no frame atual no pressionar o dash button
        bool hitDash = false;
        if (CheckDashKey())
        {
            hitDash = HitDashButton == true ? false : true;
        }
        HitDashButton = CheckDashKey();
        //vai ser true toda vez que o botao de dash for segurado





        #region Grab

        if (useGrab)
        {
            // Ledge and rope grabs exist only in side view. The ledge probe on the facing side
            // grabs unless input points away from it, places the body relative to the ledge's y,
            // stops motion and clears all jump state.
            if (!useYMovement)
            {
                if (!onGrab)
                {

                    DPEntity grabEnt = null;


                    if (FACING_DIR == FACING_EAST)
                    {
                        grabEnt = grabDetectorR.CollideTypes(ColGrab, grabDetectorR.x, grabDetectorR.y);
                    }
                    else
                    {
                        grabEnt = grabDetectorL.CollideTypes(ColGrab, grabDetectorL.x, grabDetectorL.y);
                    }

                    if (FACING_DIR == FACING_EAST && mx >= 0)
                    {
                        if (!grabEnt.IsNull())
                        {
                            onGrab = true;
                            onGrabRope = false;

                            grabbedEntity = grabEnt;

                            Vector3 pos = transform.position;
                            pos.y = grabEnt.transform.position.y - parent.height + parent.originY;
                            transform.position = pos;

                            velocity.x = velocity.y = 0;

                            onWallJump = false;
                            onJump = false;
                            JumpTimer = 0;
                            JumpCanAscent = false;
                            onFall = false;
                            JumpAddImpulse = false;
                            currentJump = 0;

                            if (OnGrab != null)
                                OnGrab(FACING_DIR);
                        }
                    }
                    else if (FACING_DIR == FACING_WEST && mx <= 0)
                    {
                        if (!grabEnt.IsNull())
                        {
                            onGrab = true;
                            onGrabRope = false;

                            grabbedEntity = grabEnt;

                            Vector3 pos = transform.position;
                            pos.y = grabEnt.transform.position.y - parent.height + parent.originY;
                            transform.position = pos;

                            velocity.x = velocity.y = 0;

                            onWallJump = false;
                            onJump = false;
                            JumpTimer = 0;
                            JumpCanAscent = false;
                            onFall = false;
                            JumpAddImpulse = false;
                            currentJump = 0;

                            if (OnGrab != null)
                                OnGrab(FACING_DIR);
                        }
                    }

                    // Ropes are tried only when no ledge was found, and only if AutoGrabRope is on
                    // or up is held.
                    if (CanGrabRope && grabEnt.IsNull())
                    {
                        if (AutoGrabRope || my > 0)
                        {
                            grabEnt = grabDetectorRope.CollideTypes(ColGrabRope, grabDetectorRope.x, grabDetectorRope.y);

                            if (!grabEnt.IsNull())
                            {
                                onGrab = true;
                                onGrabRope = true;

                                grabbedEntity = grabEnt;


                                Vector3 pos = transform.position;
                                pos.x = Mathf.Round(grabbedEntity.transform.position.x);
                                pos.y = Mathf.Round(grabbedEntity.transform.position.y) - parent.height + parent.originY + grabbedEntity.height;
                                transform.position = pos;

                                // The rope mass takes the character's velocity before it is
                                // zeroed, carrying the momentum into the swing.
                                DFMass m = grabEnt.GetComponent<DFMass>();

                                m.Velocity = Velocity;

                                velocity.x = velocity.y = 0;
                                onWallJump = false;
                                onJump = false;
                                JumpTimer = 0;
                                JumpCanAscent = false;
                                onFall = false;
                                JumpAddImpulse = false;
                                currentJump = 0;


                                if (OnGrabRope != null)
                                    OnGrabRope(FACING_DIR);


                                m.SendMessage("PlayerAttachEvent", SendMessageOptions.RequireReceiver);
                            }
                        }
                    }
                }
            }
        }



        // While grabbing in side view the step ends inside this block, so dash, speed, gravity and
        // the pixel walk are skipped and the position is set directly.
        if (onGrab && !useYMovement)
        {
            if (onGrabRope)
            {
                if (hitJump && !grabbedEntity.IsNull())
                {
                    onGrabRope = false;
                    onGrab = false;

                    canGrabRopeUpDown = true;

                    DFMass m = grabbedEntity.GetComponent<DFMass>();
                    // Jump-off speed follows the swing: percy is the rope's |velocity.x| / 100
                    // clamped to 1, so a rope moving at 50 gives velocity.x = maxRunSpeedX * 0.5
                    // in its direction, while velocity.y is twice maxRunSpeedY.
                    float percy = Mathf.Clamp01(Mathf.Abs(m.Velocity.x) / 100);

                    velocity.x = maxRunSpeedX * Mathf.Sign(m.Velocity.x) * percy;
                    velocity.y = maxRunSpeedY * 2;

                    // Blocks re-grabbing for 0.1 s so the auto-grab check doesn't catch the same
                    // rope on the next step.
                    CanGrabRope = false;
                    Invoke("UpdateGrabRope", 0.1f);

                    Soltou = false;

                    m.SendMessage("PlayerDettachEvent", SendMessageOptions.RequireReceiver);

                    if (OnRopeJumpAction != null)
                        OnRopeJumpAction();
                    return;
                }
                else
                {
                    if (mx != 0)
                    {
                        DFMass m = grabbedEntity.GetComponent<DFMass>();

                        m.useExtraForce = true;

                        // ctrl points from the held mass toward the simulator's first mass,
                        // rightctrl is it turned a quarter clockwise, and their normalized sum,
                        // halfway between them, sets the push direction, flipped by the sign of
                        // mx.
                        Vector3 ctrl = (m.simulator.GetMass(0).transform.position - m.transform.position).normalized;
                        Vector3 rightctrl = new Vector3(ctrl.y, -ctrl.x, 0);



                        m.extraForce += ((rightctrl + ctrl).normalized * mx) * GrabSwingForce;

                        if (OnGrabRopeSwing != null)
                            OnGrabRopeSwing();
                    }

                    // Down moves the hold to the next mass in the chain and up to the previous
                    // one; the held mass gets mass 2 and the one let go gets 1.
                    if (my < 0 && canGrabRopeUpDown)
                    {
                        canGrabRopeUpDown = false;
                        Invoke("UpdateGrabRopeUpDown", grabRopeUpDownTime);

                        DFMass m = grabbedEntity.GetComponent<DFMass>();
                        DPEntity e2 = m.simulator.GetNextMass(m);

                        if (!e2.IsNull())
                        {
                            grabbedEntity.GetComponent<DFMass>().mass = 1;
                            grabbedEntity = e2;
                            grabbedEntity.GetComponent<DFMass>().mass = 2;

                            if (OnGrabRopeMoveDown != null)
                                OnGrabRopeMoveDown();
                        }
                    }
                    if (my > 0 && canGrabRopeUpDown)
                    {
                        canGrabRopeUpDown = false;
                        Invoke("UpdateGrabRopeUpDown", grabRopeUpDownTime);

                        DFMass m = grabbedEntity.GetComponent<DFMass>();
                        DPEntity e2 = m.simulator.GetPrevMass(m);

                        if (!e2.IsNull())
                        {
                            grabbedEntity.GetComponent<DFMass>().mass = 1;
                            grabbedEntity = e2;
                            grabbedEntity.GetComponent<DFMass>().mass = 2;

                            if (OnGrabRopeMoveUp != null)
                                OnGrabRopeMoveUp();
                        }
                    }
                    // Keeps the character snapped, in whole pixels, to the held mass each step.
                    Vector3 pos = transform.position;
                    pos.x = Mathf.Round(grabbedEntity.transform.position.x);
                    pos.y = Mathf.Round(grabbedEntity.transform.position.y) - parent.height + parent.originY + grabbedEntity.height;
                    transform.position = pos;

                    return;
                }
            }
            else
            {
                // On a ledge, up starts the climb that DoGrabAnim finishes after GrabUpTime; down
                // or running out of stamina lets go.
                if (!onGrabAnimation)
                {
                    if (my > 0)
                    {
                        if (!grabbedEntity.IsNull())
                        {
                            onGrabAnimation = true;


                            if (OnGrabStartUp != null)
                                OnGrabStartUp(FACING_DIR);


                            Invoke("DoGrabAnim", GrabUpTime);
                            return;
                        }
                    }

                    if(my < 0 || endGrabOutOfStamina)
                    {
                        Soltou = false;
                        onGrab = false;

                        if (OnGrabDown != null)
                            OnGrabDown(FACING_DIR);
                    }
                }
            }


            return;
        }
        #endregion


        #region Dash
        // Dash speed multipliers, left at 1 when no dash is running.
        float xMult = 1;
		float yMult = 1;


        if (useDash)
        {


            bool dashB = false;



            // East and west accept a double tap of either side, since the dash direction is chosen
            // separately; diagonals need both matching taps latched in the same step.
            if (FACING_DIR == FACING_WEST)
            {
                dashB = tapped || tapped2;
            }

            if (FACING_DIR == FACING_EAST)
            {
                dashB = tapped2 || tapped;
            }

            if (FACING_DIR == FACING_NORTH)
            {
                dashB = tapped3;
            }

            if (FACING_DIR == FACING_SOUTH)
            {
                dashB = tapped4;
            }

            if (FACING_DIR == FACING_NORTHEAST)
            {
                dashB = tapped2 && tapped3;
            }

            if (FACING_DIR == FACING_NORTHWEST)
            {
                dashB = tapped && tapped3;
            }

            if (FACING_DIR == FACING_SOUTHEAST)
            {
                dashB = tapped2 && tapped4;
            }

            if (FACING_DIR == FACING_SOUTHWEST)
            {
                dashB = tapped && tapped4;
            }


            // Taps are cleared every step whether or not they started a dash, so a double tap is
            // only used by the first physics step after it latches.
            tapped = tapped2 = tapped3 = tapped4 = false;


            if (useDoubleTap == false)
                dashB = false;


            bool dashWaited = false;

            // Counts down every step, so a dash can start once dashWaitTime has passed since the
            // last one ended.
            dashWaitTimer -= Time.deltaTime;

            if (dashWaitTimer <= 0)
                dashWaited = true;

            // Pressing the dash key during the cooldown raises OnDashFail.
            if (hitDash && !onDash)
            {
                if (dashWaited == false)
                {
                    if (OnDashFail != null)
                        OnDashFail();

                    dashDirection = 0;
                }
            }




            // Dashes start only on the ground, off the ladder, uncrouched and after the cooldown;
            // because && stops early, stamina is charged only when every other condition holds.
            if ((hitDash || dashB) && !onDash && !onStair && dashWaited && onGround && !_Crouched && StaminaCanPerformAction(staminaDashLost))
            {
                onDash = true;
                dashTimer = 0;
                isAirDash = false;

                if (!onGround)
                    isAirDash = true;



                // A horizontal key picks the dash direction; without one, defaultBackwardDash
                // makes a dash facing east use -1. Facing north or south sets no dashDirection
                // here.
                if (FACING_DIR == FACING_EAST && mx != 0)
                    dashDirection = mx;
                else
                if (FACING_DIR == FACING_EAST)
                    dashDirection = defaultBackwardDash ? -1 : 1;

                if (FACING_DIR == FACING_WEST && mx != 0)
                    dashDirection = mx;
                else
                if (FACING_DIR == FACING_WEST)
                    dashDirection = defaultBackwardDash ? 1 : -1;




                if (OnDashStart != null)
                    OnDashStart(mx == 0 ? 0 : 1);
            }


            // Each dashing step forces full input along the dash direction, multiplies speed by
            // dashMultiplier and zeroes the cross axis; diagonals scale both by 0.7071, so a 2.5
            // dash gives about 1.77 per axis.
            if (onDash)
            {
                dashTimer += Time.deltaTime;

                if (OnDashing != null)
                    OnDashing();

                // The step that ends the dash still moves at dash speed, since the multipliers are
                // applied below.
                if (dashTimer > dashTime)
                {
                    onDash = false;
                    dashDirection = 0;

                    if (OnDashEnd != null)
                        OnDashEnd();




                    dashWaitTimer = dashWaitTime;

                    if (OnDashStartWait != null)
                        OnDashStartWait(dashWaitTime);
                }

                xMult = dashMultiplier;
                yMult = dashMultiplier;


                if (FACING_DIR == FACING_EAST)
                {
                    mx = 1;
                    yMult = 0;
                }

                if (FACING_DIR == FACING_WEST)
                {
                    mx = -1;
                    yMult = 0;
                }

                if (dashDirection != 0)
                {
                    mx = dashDirection;
                    yMult = 0;
                }


                if (FACING_DIR == FACING_SOUTH)
                {
                    my = -1;
                    xMult = 0;
                }

                if (FACING_DIR == FACING_NORTH)
                {
                    my = 1;
                    xMult = 0;
                }

                if (FACING_DIR == FACING_NORTHEAST)
                {
                    mx = 1;
                    my = 1;
                }

                if (FACING_DIR == FACING_NORTHWEST)
                {
                    mx = -1;
                    my = 1;
                }

                if (FACING_DIR == FACING_SOUTHEAST)
                {
                    mx = 1;
                    my = -1;
                }

                if (FACING_DIR == FACING_SOUTHWEST)
                {
                    mx = -1;
                    my = -1;
                }


                if (mx != 0 && my != 0)
                {
                    xMult *= 0.7071f;
                    yMult *= 0.7071f;
                }
            }
		}
        #endregion

        // Runs after the dash stage so this step's movement already uses the matching collision
        // list.
        UpdateColType();
		float crouchMult = _Crouched ? crouchSpeedReduction : 1;
		float fatorAcelLado = 1;

		// Walking targets: with maxSpeedX 2, crouched at 0.5 and mx 1, velx is 1 pixel per step.
		float velx = !useXMovement ? 0 : SpeedXMult * crouchMult * maxSpeedX * mx * fatorAcelLado;
		float vely = !useYMovement ? 0 : SpeedYMult * crouchMult * maxSpeedY * my;


        // In side view running can start only on the ground but, once started, lasts in the air
        // until the run key is released.
        if(useYMovement)
        {
            if (PressionouRunning)
                isRunning = true;
        }else
        {
            if (PressionouRunning && onGround)
                isRunning = true;
        }
        if (!PressionouRunning)
            isRunning = false;

        if (useRun)
            if (CheckRunKey() && isRunning && !onDash && !_Crouched) 
			{
                // Run speed replaces the walking target and ignores SpeedXMult and the crouch
                // factor.
                velx = !useXMovement ? 0 : maxRunSpeedX * mx;
                vely = !useYMovement ? 0 : maxRunSpeedY * my;
			}

		velx = xMult * velx;
		vely = yMult * vely;

        // Locked up or down slows x, locked left or right slows y, so sideways motion is slower
        // than motion along the locked direction.
        if (ZeldaStyleFacingDir)
        {
            if (estadoDirecao != 0)
            {
                if (estadoDirecao <= 2)
                {
                    velx *= ZeldaVelocityReduction;
                }
                else
                if (estadoDirecao > 2)
                {
                    vely *= ZeldaVelocityReduction;
                }

            }
        }


        float acelx = AccelerationX;
        float acely = AccelerationY;


        // With no input on an axis it uses SlideAceleration instead; in side view the factor is
        // also scaled by JumpAirFriction off the ground.
        if (useXMovement)
        {
            if(mx == 0)
            {
                acelx = SlideAceleration;
            }


            if (!useYMovement)
            {
                velocity.x = Mathf.Lerp(velocity.x, velx, (onGround ? 1 : JumpAirFriction) * acelx);
            }
            else
            {
                velocity.x = Mathf.Lerp(velocity.x, velx, acelx);
            }
		}


		if (useYMovement)
		{
            if (my == 0)
            {
                acely = SlideAceleration;
            }

            // y follows input only in free movement; in side view it is left to the jump and
            // gravity stages.
            velocity.y = Mathf.Lerp(velocity.y, vely, acely);
		}



		#region Pulo no move ou keydown
		// A held jump key still counts as a press while Soltou is set, e.g. after a release or a
		// knockback.
		if (!hitJump && Soltou && CheckJumpKey())
			hitJump = true; //using move


		if (useJump && isTopDown == false)
		{
			#region Wall Jump e Wall Slide
            if (useWalljump)
            {
                // Requires pushing toward a wall within wallJumpTolerance while in the air; the
                // body is moved into contact, any dash ends and the jump state restarts.
                if (mx < 0 && hitJump && !parent.CollideTypes(collisionTypesWallJumpAndSlide, parent.x - wallJumpTolerance, parent.y).IsNull() && !onGround)
                {
                    parent.MoveBy(-wallJumpTolerance, 0, collisionTypesWallJumpAndSlide, true);
                    onWallJump = true;
                    wallJumpTimer = 0;
                    walljumpDir = -1;
                    walljumpCanAscent = true;

                    if (OnWallJumpAction != null)
                        OnWallJumpAction(-1);

                    if (onDash)
                    {
                        onDash = false;
                        if (OnDashEnd != null)
                            OnDashEnd();
                    }

                    currentJump = 0;
                    onJump = true;
                    JumpTimer = 0;
                    JumpCanAscent = true;
                    JumpAddImpulse = true;
                    Soltou = false;
                    onFall = false;
                    isRunning = false;


                }

                if (mx > 0 && hitJump && !parent.CollideTypes(collisionTypesWallJumpAndSlide, parent.x + wallJumpTolerance, parent.y).IsNull() && !onGround)
                {
                    parent.MoveBy(wallJumpTolerance, 0, collisionTypesWallJumpAndSlide, true);
                    onWallJump = true;
                    wallJumpTimer = 0;
                    walljumpDir = 1;
                    walljumpCanAscent = true;

                    if (OnWallJumpAction != null)
                        OnWallJumpAction(1);

                    if (onDash)
                    {
                        onDash = false;
                        if (OnDashEnd != null)
                            OnDashEnd();
                    }

                    currentJump = 0;
                    onJump = true;
                    JumpTimer = 0;
                    JumpCanAscent = true;
                    JumpAddImpulse = true;
                    Soltou = false;
                    onFall = false;
                    isRunning = false;

                }


                if (onWallJump)
                {
                    // The lerp factor falls from 1 to 0 over wallJumpTime, so the push away starts
                    // at full wallJumpSpeed and fades as the other stages take over.
                    if (walljumpCanAscent)
                        velocity.x = Mathf.Lerp(velocity.x, -walljumpDir * wallJumpSpeed, (1) - (wallJumpTimer / wallJumpTime));

                    wallJumpTimer += Time.deltaTime;
                    if (wallJumpTimer > wallJumpTime)
                    {
                        wallJumpTimer = 0;
                        walljumpCanAscent = false;
                        onWallJump = false;
                    }
                }
            }
            #endregion


            #region Cair da borda e jump Extra
            //JumpExtra
            if (onJump == false && !onGround)
			{
				

				// Walking off an edge becomes a fall that counts as one jump used, with no rise.
				onJump = true;
				JumpTimer = 0;
				JumpCanAscent = false;
				JumpAddImpulse = false;

				currentJump = 1;
                onFall = true;
			}

			// An air jump needs a jump left; any press in the air also runs the ground probe
			// below.
			if (onJump && hitJump)
			{
				if (currentJump < MaxJumps)
				{
                    if (OnAirJumpAction != null)
                        OnAirJumpAction();

					currentJump++;


					onJump = true;
					JumpTimer = 0;
					JumpCanAscent = true;
					JumpAddImpulse = true;
					Soltou = false;
                    onFall = false;

                }


                // The detector is reset and moved down up to JumpToleranceDistance; if
                // MoveCollideY reports contact the body moves down by the same offset and is
                // marked on ground, so the ground reset and ground jump just below start a fresh
                // jump in this same step.
                if (hitJump && !onStair) //do tolerance
                {
                    groundDetector.transform.localPosition = Vector3.zero;
                    achouGround = false;
                    groundDetector.MoveBy(0f, -JumpToleranceDistance, collisionTypesSolidPlusOneWay, true);

                    if (achouGround)
                    {
                        parent.MoveBy(0, groundDetector.transform.localPosition.y, collisionTypesSolidPlusOneWay, true);
                        onGround = true;
                        if (OnJumpTolera != null)
                            OnJumpTolera();
                    }
                }
            }
			#endregion

			//ground
			if (onGround)
			{
				// Landing clears all jump and wall-jump state.
				onWallJump = false;
				onJump = false;
				JumpTimer = 0;
				JumpCanAscent = false;
                onFall = false;
                currentJump = 0;
				JumpAddImpulse = false;
				Soltou = false;
			}

			//start J
			if (onJump == false && onGround && hitJump && !onStair)
			{
				// A ground jump uses the first of MaxJumps.
				currentJump = 1;

				onJump = true;
				JumpTimer = 0;
				JumpCanAscent = true;
				JumpAddImpulse = true;

                if (OnJumpAction != null)
                    OnJumpAction();

            }

			if (onJump)
			{
				if (JumpCanAscent)
				{
					// With the factor at 1 on the first rising step velocity.y becomes exactly
					// JumpSpeed (or wallJumpSpeedY), and later steps pull less. The walking target
					// is multiplied by 6 for air control while rising.
					velocity.y = Mathf.Lerp(velocity.y, onWallJump ? wallJumpSpeedY : JumpSpeed, (1) - (JumpTimer / JumpTime));
                    fatorAcelLado = 6;

                    velx = !useXMovement ? 0 : SpeedXMult * crouchMult * maxSpeedX * mx * fatorAcelLado;


                    velocity.x = Mathf.Lerp(velocity.x, velx, (onGround ? 1 : JumpAirFriction) * AccelerationX);
				}

				JumpTimer += Time.deltaTime;
				if (JumpTimer > JumpTime)
				{
					JumpTimer = 0;
					JumpCanAscent = false;
				}

				// Once releasing jump clears the impulse flag, ascent control ends the rise, so
				// shorter presses give lower jumps.
				if (JumpEnableAscentControl && JumpAddImpulse == false)
				{		
					JumpCanAscent = false;
				}
			}
		}
		#endregion

		#region Stairs
		//detectar escadas
        
        
        DPEntity st = parent.CollideTypes(collisionTypesStair, parent.x, parent.y);
		// Holding up while overlapping a Stair entity takes the ladder and stops motion.
		if (onStair == false && my > 0 && !st.IsNull())
		{
			onStair = true;

			onJump = false;

			velocity.x = velocity.y = 0;

			stairCenterX = st.centerX;

            if (OnEnterLadder != null)
                OnEnterLadder();
		}
		else //exit stairs
		{
			//walk in diagonal and reach the step base
			if (!onStair && my < 0 && parent.CollideTypes(collisionTypesStair, parent.x, parent.y).IsNull())
			{
                // From the top: pressing down while just above a ladder, with no solid below,
                // steps one pixel down onto it.
                DPEntity aSt = parent.CollideTypes(collisionTypesStair, parent.x, parent.y - 1);

                if (!aSt.IsNull() && parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - 1).IsNull())
				{
					parent.y -= 1;

					onStair = true;

					onGround = false; //note ground detection on downkey for stairs

					velocity.x = velocity.y = 0;

                    st = aSt;

                    stairCenterX = st.centerX;

                    if (OnEnterLadder != null)
                        OnEnterLadder();
                }
			}

			//normal exit, walk off the 'platform' not the stair
			if (onStair && parent.CollideTypes(collisionTypesStair, parent.x, parent.y).IsNull())
			{
				// Leaving the ladder's area ends climbing.
				onStair = false;
				
                if (OnExitLadder != null)
                    OnExitLadder();
			}
		}
		#endregion

		#region Timing do Pulo Extra, e pulo longo
		//esse bloco serve para permitir o pulo longo, e o pulo tambem qndo se sai da plataform
		if (onJump && JumpCanAscent && JumpAddImpulse)
		{
			// Releasing jump during the rise clears the impulse flag that ascent control watches.
			if (!CheckJumpKey())
			{
				JumpAddImpulse = false;
			}
		}
		#endregion

		// Applied after the jump stage, so even the first rising step is pulled down: 4 becomes
		// 3.1 with the defaults.
		if (useGravity)
		{
			if(!onStair)
			velocity.y = Mathf.Lerp(velocity.y, Gravity, GravityAcceleration);
		}

		#region Wall Slide
        // A wall slide needs input toward a wall one pixel away and no ladder, ground, grab or
        // dash.
        bool wallslideG = false;

        if (useWallSlide)
        {
            if (mx < 0 && !parent.CollideTypes(collisionTypesWallJumpAndSlide, parent.x - 1, parent.y).IsNull())
            {
                wallslideG = true;
            }

            if (mx > 0 && !parent.CollideTypes(collisionTypesWallJumpAndSlide, parent.x + 1, parent.y).IsNull())
            {
                wallslideG = true;
            }

            if (onStair)
                wallslideG = false;

            if (onGround)
                wallslideG = false;

            if (onGrab)
                wallslideG = false;

            if (onDash)
                wallslideG = false;
        }


		// Only slows falling: each step multiplies downward speed by SlideReduction.
		if (wallslideG && velocity.y < 0)
		{
            if (OnSliding != null)
                OnSliding(mx);

			velocity.y = SlideReduction * velocity.y;
		}
        #endregion
        #region Stairs
        // On a ladder input drives both axes, x is eased toward stairCenterX, and ladder contact
        // cancels knockback.
        if (onStair)
		{
			float stairvelx = StairSpeedX * mx;
			float stairvely = StairSpeedY * my;

			velocity.x = Mathf.Lerp(velocity.x, stairvelx, AccelerationX);
			velocity.y = Mathf.Lerp(velocity.y, stairvely, AccelerationY);

			velocity.x *= StairSpeedX;
			velocity.y *= StairSpeedY;

			knockbackTimer = 0;

			transform.position = new Vector3(Mathf.Round( Mathf.Lerp(transform.position.x, stairCenterX, 0.5f)), transform.position.y, transform.position.z);

			// Climbing down onto solid ground leaves the ladder.
			if (my < 0 && !parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - 1).IsNull())
			{
				onStair = false;

                if (OnExitLadder != null)
                    OnExitLadder();
            }

			// Jumping off the ladder starts a rise unless down is held, in which case the
			// character just drops; either way one jump is used.
			if (hitJump)
			{
				onStair = false;
				currentJump = 1;

				onJump = false;

				JumpTimer = 0;
				JumpCanAscent = false;

				if (my >= 0)
				{
					currentJump = 1;

					onJump = true;

					JumpTimer = 0;
					JumpCanAscent = true;
				}


                if (OnExitLadder != null)
                    OnExitLadder();
            }
        }
		#endregion
        #region Crouch

        // Crouching applies only in side view on the ground outside ladders, grabs and dashes;
        // under Bloqueio my is 0 but the crouch is kept.
        if (!useYMovement && onGround && !onStair && ! onGrab && !onGrabRope && !onDash)
        {
			if (useCrouch)
			if (!_Crouched && my < 0)
            {
                Crouched = true;
            }else
            if (_Crouched && !Bloqueio && my >= 0)
            {
                Crouched = false;
            }
        }

		// Leaving the ground stands the character up.
		if (OnGround == false && _Crouched == true)
			Crouched = false;


		#endregion

		#region Knockback
		// Knockback ends any dash and overwrites velocity every step it runs; it doesn't run on a
		// ladder, and if not mid-jump it sets Soltou so a held jump key counts as a press.
		if (knockbackTimer > 0f && !onStair)
		{
			if (onDash)
			{
				onDash = false;

                if (OnDashEnd != null)
                    OnDashEnd();
            }


			knockbackTimer -= Time.deltaTime;

			if (!onJump)
				Soltou = true;


			if (knockbackFromLeft)
			{
				velocity.x = -knockbackForceX;
				velocity.y = knockbackForceY;
			}
			else
			{
				velocity.x = knockbackForceX;
				velocity.y = knockbackForceY;
			}
		}
        #endregion
        if (!useYMovement && onDash && isAirDash)
        {
            velocity.y = 0;
        }

        //stop deslisamento eterno

        if (Mathf.Abs(velocity.x) < 0.001f)        
			velocity.x = 0;		

		// Both axes snap values under 0.001 to zero, ending the long tail the Lerp stages would
		// otherwise leave.
		if (Mathf.Abs(velocity.y) < 0.001f)		
			velocity.y = 0;
		


        //max fall speed

        if (!useYMovement && velocity.y < -maxSpeedY)
        {
            // Side-view fall speed is capped at maxSpeedY.
            velocity.y = Tools.sign(velocity.y) * maxSpeedY;
        }
		float moveX = velocity.x;
		float moveY = velocity.y;


        ////////////////

        lastPosition = transform.position;

        // lastPosition was stored just before this; side view uses doPixelWalk and free movement
        // doPixelWalk8dir.
        if (!useYMovement)
		doPixelWalk(moveX, moveY); //newvelx, newvely
        else   
            doPixelWalk8dir(moveX, moveY); //newvelx, newvely
    }

    #region Collisions


    bool achouGround;
    /// <summary>
    /// Hooked to the ground detector in Awake; it only sets achouGround, which the jump tolerance
    /// probe clears before moving the detector and reads afterwards.
    /// </summary>
    void MoveCollideY(DPEntity e, int sign, out bool result)
    {
		result = true;
        achouGround = true;
    }

	#endregion

	#region Save Load
	/// <summary>
	/// Only position, facing and lastPosition are stored and restored; velocity and action state
	/// are left as they are.
	/// </summary>
	public void SaveState(PlatformControllerState state)
	{
		state.currentPosition = transform.position;
		state.FACING_DIR = FACING_DIR;
        state.lastPosition = lastPosition;
    }
	public void RestoreState(PlatformControllerState state)
	{
        transform.position = state.currentPosition;
        FACING_DIR = state.FACING_DIR;
        lastPosition = state.lastPosition;
    }
    #endregion
}
