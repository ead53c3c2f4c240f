/*
 * Polls XInput controllers once per Update, keeping each pad's previous and current GamePadState
 * so button presses and releases can be detected, and sends rumble once per LateUpdate. Callers
 * address pads with 1-based indices, which map to the 0-based slots created in Awake. The
 * overloads without an index check every slot. Vibration requests made during a frame are merged
 * to their per-side maximum and sent only when they differ from the levels last sent. OnDestroy
 * stops all rumble and resets the cached levels.
 */
using UnityEngine;
using System.Linq;
using XInputDotNetPure;
using System;

/// <summary>
/// XInputを使用したゲームパッドからの入力です。
/// </summary>
public class GamepadInputXInput : GamepadInput
{
	/// <summary>
	/// 1Pの左スティックのY軸の反転
	/// </summary>
    [SerializeField]
    bool axisPrimaryYReversed;

	/// <summary>
	/// 1Pの右スティックのY軸の反転
	/// </summary>
    [SerializeField]
    bool axisSecordaryYReversed;

	/// <summary>
	/// ゲームパッドの状態
	/// </summary>
	GamepadData[] dataList;
	
	/// <summary>
	/// ゲームパッド数の最大
	/// </summary>
	[SerializeField]
    int gamepadCount = 2;

	private void Awake ()
	{
		// Sized once from gamepadCount. Slot i polls PlayerIndex i, so a caller's 1-based index n
		// reads slot n - 1.
		this.dataList = new GamepadData[ this.gamepadCount ];
		for ( int i = 0; i < this.gamepadCount; i++ )
		{
			this.dataList[i] = new GamepadData( (PlayerIndex)i );
		}
	}

	/// <summary>
	/// ClearVibration sends zero directly instead of queuing a request, since no LateUpdate runs
	/// after OnDestroy.
	/// </summary>
	private void OnDestroy ()
	{
		// シーン遷移時のバイブレーション消し忘れ防止
		foreach ( var data in this.dataList ) { data.ClearVibration (); }
	}

	private void Update ()
	{
		// Each pad moves its current state into PreviousState before polling, so the edge checks
		// compare this Update's reading with the one before it.
		foreach ( var data in this.dataList ) { data.Update(); }
	}

    private void LateUpdate ()
    {
        // Sends the vibration merged from SetLowestVibrationThisFrame calls made earlier in the
        // frame.
        foreach (var data in this.dataList) { data.LateUpdate(); }
    }

	/// <summary>
	/// ボタンの入力情報を取得を取得します。
	/// </summary>
	/// <param name="gamepadIndex">インデックス</param>
	/// <param name="button">ボタン</param>
	/// <returns>入力情報</returns>
	public override bool GetButton ( int gamepadIndex, Button button )
	{
		// gamepadIndex is 1-based: 1 reads slot 0, while 0 or a value above gamepadCount falls
		// outside the array.
		var data = this.dataList[ gamepadIndex - 1 ];

		return IsButtonPressed ( data.CurrentState, button );
	}

	/// <summary>
	/// ボタンの入力情報を取得を取得します。
	/// 押した瞬間を判定します
	/// </summary>
	/// <param name="gamepadIndex">インデックス</param>
	/// <param name="button">ボタン</param>
	/// <returns>入力情報</returns>
	public override bool GetButtonDown ( int gamepadIndex, Button button )
	{
		var data = this.dataList[ gamepadIndex - 1 ];

		// True only on the first polled frame the button is down, when it was released in
		// PreviousState and is pressed in CurrentState.
		return !IsButtonPressed ( data.PreviousState, button ) && IsButtonPressed ( data.CurrentState, button );
	}

	/// <summary>
	/// ボタンの入力情報を取得を取得します。
	/// 離した瞬間を判定します
	/// </summary>
	/// <param name="gamepadIndex">インデックス</param>
	/// <param name="button">ボタン</param>
	/// <returns>入力情報</returns>
	public override bool GetButtonUp ( int gamepadIndex, Button button )
	{
		var data = this.dataList[ gamepadIndex - 1 ];

		// True only on the first polled frame after release, when it was pressed in PreviousState
		// and is released in CurrentState.
		return IsButtonPressed ( data.PreviousState, button ) && !IsButtonPressed ( data.CurrentState, button );
	}

	/// <summary>
	/// ボタンの入力情報を取得を取得します。
	/// </summary>
	/// <param name="button">ボタン</param>
	/// <returns>入力情報</returns>
	public override bool GetButton ( Button button )
	{
		// True if the button is held on any pad. An unmapped Button value throws from
		// IsButtonPressed.
		return this.dataList.Any 
		( 
			data =>
			{
                return IsButtonPressed(data.CurrentState, button);
			}			
		);
	}

	/// <summary>
	/// ボタンの入力情報を取得を取得します。
	/// 押した瞬間を判定します
	/// </summary>
	/// <param name="button">ボタン</param>
	/// <returns>入力情報</returns>
	public override bool GetButtonDown ( Button button )
	{
		// Reuses the indexed overload with 1-based indices and stops at the first pad that just
		// pressed the button.
		for ( int i = 1; i <= this.gamepadCount; i++ )
		{
			if ( this.GetButtonDown ( i, button ) )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// ボタンの入力情報を取得を取得します。
	/// 離した瞬間を判定します
	/// </summary>
	/// <param name="button">ボタン</param>
	/// <returns>入力情報</returns>
	public override bool GetButtonUp ( Button button )
	{
		for ( int i = 1; i <= this.gamepadCount; i++ )
		{
			if ( this.GetButtonUp ( i, button ) )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// アナログスティック、トリガーの入力情報を取得を取得します。
	/// </summary>
	/// <param name="gamepadIndex">インデックス</param>
	/// <param name="axis">軸</param>
	/// <returns>入力情報</returns>
	public override float GetAxis ( int gamepadIndex, Axis axis )
	{
		// Stick values pass through unchanged, except that the serialized reversal flags can
		// negate the two Y axes.
		GamePadState state = this.dataList[ gamepadIndex - 1 ].CurrentState;

		switch ( axis )
		{
			case Axis.PrimaryX:	    return state.ThumbSticks.Left.X;
			case Axis.PrimaryY:	    return state.ThumbSticks.Left.Y * ( this.axisPrimaryYReversed    ? -1 : 1 );
			case Axis.SecondaryX:	return state.ThumbSticks.Right.X;
			case Axis.SecondaryY:	return state.ThumbSticks.Right.Y * ( this.axisSecordaryYReversed ? -1 : 1 );
			// Combines both triggers into one axis: right 0.8 and left 0.3 give 0.5, and pulling
			// both equally gives 0.
			case Axis.Trigger:	    return state.Triggers.Right - state.Triggers.Left;
			default: throw new NotImplementedException(axis.ToString());
		}
	}

    /// <summary>
    /// 押されているかどうかを判定します
    /// </summary>
    /// <param name="state">コントローラの状態</param>
    /// <param name="button">判定するボタン</param>
    /// <returns>押せればtrue</returns>
    private bool IsButtonPressed(GamePadState state, Button button)
    {
        // Maps the Button value to an XInput button, with LeftBack and RightBack read from the
        // shoulder buttons. Any other value throws NotImplementedException.
        switch (button)
        {
            case Button.A:          return state.Buttons.A              == ButtonState.Pressed;
            case Button.B:          return state.Buttons.B	            == ButtonState.Pressed;
            case Button.X:          return state.Buttons.X              == ButtonState.Pressed;
            case Button.Y:          return state.Buttons.Y              == ButtonState.Pressed;
            case Button.Start:      return state.Buttons.Start	        == ButtonState.Pressed;
            case Button.Back:       return state.Buttons.Back	        == ButtonState.Pressed;
            case Button.LeftBack:   return state.Buttons.LeftShoulder   == ButtonState.Pressed;
            case Button.RightBack:  return state.Buttons.RightShoulder  == ButtonState.Pressed;
            default: throw new NotImplementedException(button.ToString());
        }
    }
    
	/// <summary>
	/// 最小値のバイブレーションを設定します。
	/// </summary>
	public override void SetLowestVibrationThisFrame ( int gamepadIndex, float left, float right )
	{
		// Only records a request; nothing reaches the pad until this component's LateUpdate.
		this.dataList[ gamepadIndex - 1 ].SetLowestVibrationThisFrame ( left, right );
	}

	/// <summary>
	/// 1フレーム分のゲームパッド情報
	/// </summary>
	class GamepadData
	{
		#region メンバ変数

		/// <summary>
		/// currentVibration holds the last levels sent to the pad. newVibration holds this frame's
		/// merged request, where -1 means that side has no request.
		/// </summary>
		float currentVibrationLeft  = 0.0f;
		float currentVibrationRight = 0.0f;
		float newVibrationLeft      = 0.0f;
		float newVibrationRight     = 0.0f;

		#endregion

		#region プロパティ

		/// <summary>
		/// プレイヤーインデックスを取得します。
		/// </summary>
		public PlayerIndex PlayerIndex { get; private set; }

		/// <summary>
		/// 現在の状態を取得します。
		/// </summary>
		public GamePadState CurrentState { get; private set; }

		/// <summary>
		/// 前回の状態を取得します。
		/// </summary>
		public GamePadState PreviousState { get; private set; }

		#endregion

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public GamepadData ( PlayerIndex playerIndex )
		{
			this.PlayerIndex = playerIndex;
			// Starting both requests at -1 means the first LateUpdate sends nothing until a
			// request arrives.
			this.newVibrationLeft = this.newVibrationRight = -1.0f;
		}

		/// <summary>
		/// 更新処理を行います。
		/// </summary>
		public void Update ()
		{
			this.PreviousState = this.CurrentState;
			this.CurrentState = GamePad.GetState ( this.PlayerIndex );
		}

		/// <summary>
		/// 更新処理を行います。
		/// </summary>
		public void LateUpdate ()
		{
			// With no request on either side, the pad keeps its last rumble level, which persists
			// until a later request changes it or ClearVibration runs.
			if ( this.newVibrationLeft < 0.0f && this.newVibrationRight < 0.0f ) { return; }
			// A side without a request keeps its current level, so a request for the left motor
			// alone leaves the right unchanged.
			if ( this.newVibrationLeft  < 0.0f ) { this.newVibrationLeft  = this.currentVibrationLeft;  }
			if ( this.newVibrationRight < 0.0f ) { this.newVibrationRight = this.currentVibrationRight; }
			// Skips the SetVibration call when nothing changed, but still clears the request for
			// the next frame.
			if ( this.newVibrationLeft  == this.currentVibrationLeft &&	this.newVibrationRight == this.currentVibrationRight )
			{
				this.newVibrationLeft = this.newVibrationRight = -1.0f;
				return;
			}

			// Example: current (0.5, 0) with requests (0.2, -1) and (0.3, -1) merges to (0.3, -1).
			// The right side falls back to 0, so (0.3, 0) is sent and cached.
			GamePad.SetVibration ( this.PlayerIndex, this.newVibrationLeft, this.newVibrationRight );
			this.currentVibrationLeft = this.newVibrationLeft;
			this.currentVibrationRight = this.newVibrationRight;

			this.newVibrationLeft = this.newVibrationRight = -1.0f;
		}

		/// <summary>
		/// 最小のバイブレーションを設定します。
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		public void SetLowestVibrationThisFrame ( float left, float right )
		{
			// Against the -1 sentinel the first request always wins, and later requests in the
			// same frame keep only the stronger level per side.
			this.newVibrationLeft  = Mathf.Max ( this.newVibrationLeft,  left  );
			this.newVibrationRight = Mathf.Max ( this.newVibrationRight, right );
		}

		/// <summary>
		/// バイブレーションをクリアします。
		/// </summary>
		public void ClearVibration ()
		{
			// Stops the motors at once and resets both caches, so a following frame with no
			// request resends nothing.
			GamePad.SetVibration ( this.PlayerIndex, 0.0f, 0.0f );

			this.currentVibrationLeft  = 0.0f;
			this.currentVibrationRight = 0.0f;
			this.newVibrationLeft      = -1.0f;
			this.newVibrationRight     = -1.0f;
		}
	}
}
