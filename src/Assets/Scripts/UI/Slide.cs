/*
 * Tracks a one-axis scroll offset for a touch region. Dragging inside the rect moves the offset,
 * and releasing gives a fling speed that decays at a constant rate. When nothing moves, the offset
 * springs back inside its bounds or snaps to a cell grid. Update must run once per frame: it reads
 * input, advances motion, clamps the offset and returns it, and the SlideTo-style methods only set
 * a speed and target for later Update calls to consume.
 */
using UnityEngine;

/*
 * 滑动操作类，可以执行上下滑动和左右滑动
 * */
public class Slide
{
	/// <summary>
	/// NaN means no target. SlideTo and SlideDistance set it, and Update clears it once the motion
	/// passes it.
	/// </summary>
	private  float m_fTargetPos = float.NaN;		//滑动的目标位置
	private Rect m_rcTouchRect;			//触摸区域
	private float m_fSlideSpeed = 0;	//滑动速度
	/// <summary>
	/// Speed lost per second, subtracted as m_fAttenuation * deltaTime each frame.
	/// </summary>
	private float m_fAttenuation = 1000;	//加速度，即速度衰减值
	
	private SlideType m_eSlideType = SlideType.UpDown;
	private bool m_bIsEnable = true;
	
	private InputManager m_InputManager;
	
	private	Vector2 m_vLastMousePos;
	/// <summary>
	/// Absolute movement summed since the press; once it passes 5 scaled pixels, the press no
	/// longer counts as a click.
	/// </summary>
	private float m_fMoveDistance = 0;
	private float m_fSlidePos = 0;
	private bool m_bIsDraging = false;
	private Vector2 m_vMouseScreenPos;
	
	private bool m_bIsClick = false;
	
	/// <summary>
	/// Overscroll allowed past either bound before the hard clamp. It is taken from the rect at
	/// construction, and ResizeTouchRect leaves it unchanged.
	/// </summary>
	private float m_fBufferLength = 0;
	
	/// <summary>
	/// Grid snapping runs only when this is above zero, so the default -1 turns it off.
	/// </summary>
	private float m_fCellSize = -1;	//网格单位大小

	private float m_fMaxLength = 0;
	public float MaxLength
	{
		get { return m_fMaxLength;}
		set{ m_fMaxLength = value;}
	}


	public Slide(Rect touchRect, InputManager inputManager, float cellSize = -1, SlideType slideType = SlideType.UpDown, float attenuation = 1000)
	{			
		m_rcTouchRect = touchRect;
		m_InputManager = inputManager;
		
		m_eSlideType = slideType;
		m_fAttenuation = attenuation;
		m_fCellSize = cellSize;
		
		if( m_eSlideType == SlideType.UpDown)
		{
			m_fBufferLength = m_rcTouchRect.height;
		}
		else
		{
			m_fBufferLength = m_rcTouchRect.width;
		}
	}

	//重新设置触摸区
	public void ResizeTouchRect(Rect touchRect)
	{
		m_rcTouchRect = touchRect;
	}

	public float Update()
	{
		m_vMouseScreenPos = Control.inputManager.ScaledScreenMousePosition;
        if (m_bIsEnable)
        {
            // A drag can only start with a press inside the touch rect.
            if (!m_bIsDraging && m_InputManager.GetMouseButtonDown(0) && m_rcTouchRect.Contains(m_vMouseScreenPos))
            {
                m_vLastMousePos = m_vMouseScreenPos;
                m_fMoveDistance = 0;
                m_bIsClick = true;

                m_bIsDraging = true;
            }
            if (m_bIsDraging && m_InputManager.GetMouseButtonUp(0))
            {
                if (m_eSlideType == SlideType.UpDown)
                {
                    // Fling speed is the movement since the previous frame divided by this frame's
                    // time. For example, 20 px over 0.02 s gives 1000; with attenuation 1000 that
                    // stops after 1 s, having travelled about 500.
                    m_fSlideSpeed = (m_vMouseScreenPos.y - m_vLastMousePos.y) / Time.deltaTime;
                }
                else
                {
                    m_fSlideSpeed = (m_vMouseScreenPos.x - m_vLastMousePos.x) / Time.deltaTime;
                }
                m_bIsDraging = false;
            }

            if (m_bIsDraging)
            {
                float fDis = 0;
                float fScale = Utils.scaleY;
                if (m_eSlideType == SlideType.UpDown)
                {
                    fDis = m_vMouseScreenPos.y - m_vLastMousePos.y;
                }
                else
                {
                    fDis = m_vMouseScreenPos.x - m_vLastMousePos.x;
                    fScale = Utils.scaleX;
                }

                m_fMoveDistance += Mathf.Abs(fDis);
                if( m_bIsClick && m_fMoveDistance > 5 * fScale )
                {
                    m_bIsClick = false;
                }

                m_fSlidePos += fDis;
                // Inertia is cancelled while the finger moves, so only the release sets a speed.
                m_fSlideSpeed = 0;

                m_vLastMousePos = m_vMouseScreenPos;
            }
        }

		if( m_fSlideSpeed != 0 )
		{
			float fLastSlidePos = m_fSlidePos;
			
			m_fSlidePos += m_fSlideSpeed * Time.deltaTime;
			
			//滑动速度减少
			float fSlideSpeed = m_fSlideSpeed;
			if(fSlideSpeed > 0 )
			{
				fSlideSpeed -= m_fAttenuation * Time.deltaTime;
			}
			else
			{
				fSlideSpeed += m_fAttenuation * Time.deltaTime;
			}
			
			//快速滑动如果方向改变则速度为0
			if(m_fSlideSpeed < 0 && fSlideSpeed > 0 || m_fSlideSpeed > 0 && fSlideSpeed < 0)
			{
				m_fSlideSpeed = 0;
			}
			else
			{
				m_fSlideSpeed = fSlideSpeed;	
			}
			
			//检查是否滑过目标位置，如果滑过则速度归0并修正位置到目标位置
			if( ! float.IsNaN(m_fTargetPos) )
			{
				// If this frame's step reached or passed the target, the offset is pinned there
				// and the target is dropped.
				if( (m_fTargetPos < fLastSlidePos && m_fTargetPos >= m_fSlidePos) ||
				    (m_fTargetPos > fLastSlidePos && m_fTargetPos <= m_fSlidePos) )
				{
					m_fSlideSpeed = 0;
					m_fSlidePos = m_fTargetPos;
					m_fTargetPos = float.NaN;
				}
			}
		}
		
		//调整边界
		float fMaxValue = m_rcTouchRect.height;
		if(m_eSlideType == SlideType.LeftRight)
		{
			fMaxValue = m_rcTouchRect.width;	
		}
		// Lower bound. With height 400, maxLength 1000 and buffer 400, the limit is 400 - 1000 -
		// 400 = -1000. It applies only when maxLength has been set above 0.
		if( m_fMaxLength > 0 && m_fSlidePos < fMaxValue - Mathf.Max(m_fMaxLength, fMaxValue) - m_fBufferLength )
		{
			m_fSlideSpeed = 0;
            m_fSlidePos = fMaxValue - Mathf.Max(m_fMaxLength, fMaxValue) - m_fBufferLength;
		}
		if(m_fSlidePos > m_fBufferLength)
		{
			m_fSlideSpeed = 0;
			m_fSlidePos = m_fBufferLength;
		}
		
		//速度为0时没有按下鼠标，检查回弹
		if( !m_bIsDraging && m_fSlideSpeed == 0)
		{
			//最大的偏移值
			float fOffsetMax =  fMaxValue -  (Mathf.Max(m_fMaxLength, fMaxValue)) - m_fSlidePos;
			if(m_fSlidePos > 1)
			{
				//回弹速度
				float fReboundSpeed = m_fSlidePos * 5 * Time.deltaTime;
				float fAbsReboundSpeed = Mathf.Abs(fReboundSpeed);
				fReboundSpeed = Mathf.Clamp(fAbsReboundSpeed, 1, fAbsReboundSpeed) * (fReboundSpeed / fAbsReboundSpeed);
				m_fSlidePos -= fReboundSpeed;
			}
			else if( fOffsetMax > 1)
			{
				//回弹速度
				float fReboundSpeed = fOffsetMax * 5 * Time.deltaTime;
				float fAbsReboundSpeed = Mathf.Abs(fReboundSpeed);
				fReboundSpeed = Mathf.Clamp(fAbsReboundSpeed, 1, fAbsReboundSpeed) * (fReboundSpeed / fAbsReboundSpeed);
				m_fSlidePos += fReboundSpeed;
			}
			else if(m_fCellSize > 0)
			{
				// Modf returns the non-negative remainder. For a negative offset -130 with cell
				// 100, the remainder is 30, below half a cell, so the offset rises toward -100. A
				// remainder of 70 lowers it toward -200.
				float fOffset = Modf(m_fSlidePos, m_fCellSize);
				if(fOffset > 1.5f || fOffset < -1.5f  )
				{
					float fReboundSpeed = Mathf.Clamp(fOffset * Time.deltaTime * 3, 1, fOffset);
					if(fOffset >= m_fCellSize * 0.5f)
					{
						m_fSlidePos -= fReboundSpeed;
					}
					else
					{
						m_fSlidePos += fReboundSpeed;	
					}
				}
			}
		}


        // The drag and click state is published to shared static flags each frame.
        MySceneManager.isTouchGUIButton = m_bIsDraging;
		InputManager.isInLimitArea = !m_bIsClick;
		return m_fSlidePos;
	}
	
	
	//画滑动条
	public void DrawSlideBar( Rect pos, Texture2D sliderIcon = null )
	{
		// Nothing is drawn when the rect's height already covers maxLength.
		if( m_rcTouchRect.height >= m_fMaxLength)
		{
			return;
		}

		// Fraction scrolled: offset -300 with maxLength 1000 gives 0.3. The thumb is the rect size
		// over maxLength times the track length.
		float fTouchPercent = -m_fSlidePos / m_fMaxLength;
		
		Rect slideRect;
		
		if( m_eSlideType == SlideType.UpDown )
		{
			float fSliderHeight = Mathf.Abs( m_rcTouchRect.height ) / m_fMaxLength * pos.height; 
			slideRect = new Rect( pos.x, fTouchPercent * pos.height, pos.width, fSliderHeight );
		}
		else
		{
			float fSliderWidth = Mathf.Abs( m_rcTouchRect.width ) / m_fMaxLength * pos.width; 
			slideRect = new Rect( fTouchPercent * pos.width, pos.y, fSliderWidth, pos.height );
		}
		if( sliderIcon )
		{
			GUI.DrawTexture( slideRect, sliderIcon );
		}
		else
		{
			GUI.Label(slideRect, string.Empty, CommonStyle.sliderBarStyle);
		}
	}

	//画滑动条
	public void DrawSlideBar( Rect pos, float width, Texture2D sliderIcon = null )
	{
		// Builds a track of scaled width along the right edge of pos, spanning its full height.
		DrawSlideBar(new Rect(pos.width - width * Utils.scaleX, 0, width * Utils.scaleX, pos.height));
	}
	
	public float Update(float maxLength)
	{
		m_fMaxLength = maxLength;
		return Update();
	}
	
	//下面这些先计算速度，速度置空时代码里会验证滑动区域边界
	//加速移动到目标位置
	public void SlideTo(float targetPos)
	{
		float fDistance = targetPos - m_fSlidePos;
		// Under constant deceleration a, starting speed a*t with t = sqrt(2d/a) covers exactly d
		// as the speed reaches 0. For d = 500 and a = 1000, t = 1 and speed is 1000; the target
		// check in Update absorbs rounding.
		float fTime = Mathf.Sqrt(Mathf.Abs(fDistance) / (0.5f * m_fAttenuation) );
		float fSpeed;
		if( fDistance > 0 )
		{
			fSpeed = m_fAttenuation * fTime;
		}
		else
		{
			fSpeed = -m_fAttenuation * fTime;
		}
		
		//记录目标位置
		m_fSlideSpeed = fSpeed;
		m_fTargetPos = targetPos;
	}
	//加速移动到指定的距离
	public void SlideDistance(float length)
	{
		// Same launch as SlideTo, with the target taken relative to the current offset.
		float fTime = Mathf.Sqrt(Mathf.Abs(length) / (0.5f * m_fAttenuation) );
		float fSpeed;
		if(length > 0 )
		{
			fSpeed = m_fAttenuation * fTime;
		}
		else
		{
			fSpeed = -m_fAttenuation * fTime;
		}
		m_fSlideSpeed = fSpeed;
		m_fTargetPos = m_fSlidePos + length;
	}
	//加速移动到最底部
	public void SlideToBottom(float maxLength)
	{
		m_fMaxLength = maxLength;
		
		SlideToBottom();
	}
	public void SlideToBottom()
	{
		// When the content fits inside the rect, there is no bottom to scroll to.
		if( m_fMaxLength <= m_rcTouchRect.height )
			return;
		
		if( m_eSlideType == SlideType.UpDown )
		{
			SlideTo(m_rcTouchRect.height - m_fMaxLength);
		}
		else
		{
			SlideTo(m_rcTouchRect.width - m_fMaxLength);
		}
	}
	//加速移动到最上方
	public  void SlideToTop(float maxLength)
	{
		m_fMaxLength = maxLength;
		
		SlideTo(0);
	}
	public void SlideToTop()
	{
		SlideTo(0);
	}
	
	public float CurrSlidePos
	{
		get{ return m_fSlidePos;}
	}
	
	//立即移动到最上方
	public void MoveToTop()
	{
		//立即移动到最上方
		m_fSlidePos = 0;
	}
	
	//立即移动到最下方
	public void MoveToBottom()
	{
		if( m_fMaxLength <= m_rcTouchRect.height )
			return;
		
		//立即移动到最下方
		if( m_eSlideType == SlideType.UpDown )
		{
			m_fSlidePos = m_rcTouchRect.height - m_fMaxLength;
		}
		else
		{
			m_fSlidePos = m_rcTouchRect.width - m_fMaxLength;
		}
	}
	
	//立即更新最大值并移动到最下方
	public void MoveToBottom(float maxLength)
	{
		m_fMaxLength = maxLength;
		
		MoveToBottom();
	}
	
	public bool IsDraging
	{
		get{ return m_bIsDraging; }
	}
	
	//获得当前鼠标的屏幕坐标，用于坐标转换，不需要每次都计算GUI点击位置
	public Vector2 MouseScreenPos()
	{
		return m_vMouseScreenPos;
	}
	
	public bool Enable
	{
		get{return m_bIsEnable;}
		set {
			// Disabling ends any drag and clears the click. Enabling marks a click, so
			// isInLimitArea turns false on the next Update.
			m_bIsEnable = value;
			if(!m_bIsEnable)
			{
				m_bIsDraging = false;
				m_bIsClick = false;	
			}
            else
            {
                m_bIsClick = true;
            }
		}
	}
	
	public bool IsClick
	{
		get{return m_bIsClick;}
	}
	
	//求余
	public static float Modf(float value, float mod)
	{
		// Works by repeated subtraction on absolute values. mod must be nonzero or the loop never
		// ends, and Update calls it only with a positive cell size.
		value = Mathf.Abs(value);
		mod =  Mathf.Abs(mod);
		while(true)
		{
			if(value < mod)
			{
				return value;
			}
			value -= mod;
		}
	}
	
	//移动Rect
    public static Rect OffsetRect(Rect rect, Vector2 pos, float extra_x = 0, float extra_y = 0)
    {
        // Shifts the rect by pos plus the extras and keeps its size.
        return new Rect(rect.x + pos.x + extra_x, rect.y + pos.y + extra_y, rect.width, rect.height);
	}
}
