/*
 * Keeps a scrolling list selection for a game menu. Reset sets the item count and SetSelection
 * moves the chosen index, scrolling the visible window just enough to keep it shown. Update is
 * called each frame: it reads input keys, repeats Up/Down and PageUp/PageDown moves at the browse
 * delay, eases each item's highlight value toward 0 or 1, and places the scroll mark, the select
 * mark and the arrow images. Init must run before use, and Reset must run before Update or
 * SetSelection, since Reset creates the animation arrays. Each move ends with OnListBoxUpdate
 * reporting the first visible index and the selection, so the caller can redraw its rows.
 */
using GUIEngine;
using com.talrerex.HurricaneXOL.Engine;

namespace GUIEngine
{
    public class ListBox : GUIEngine.Control
    {
        /// <summary>
        /// Highlight progress gained or lost per unit of deltaTime. At 4, a highlight goes fully
        /// from 0 to 1 in 0.25 of deltaTime's unit.
        /// </summary>
        private float _animSpeedFactor = 4.0f;      // 动画进度增加或减少的速度系数。数值越大越快
        private float _browseDelayTime = 0.5f;      // 翻页速度
        /// <summary>
        /// Accumulates deltaTime while a browse key is held. Update sets it to _browseDelayTime
        /// whenever no browse key is pressed, so the next press acts on its first frame.
        /// Subtracting the delay after each step keeps the leftover time for steady repeats.
        /// </summary>
        private float _browseTimer;                 // 翻页的计时器

        /*** 以下皆物理量 ***/
        int _slotCount;                             // 每一个页面能显示的行数
        int _count;                                 // 该列表里的总项数
        int _pointer;                               // 当前显示的第一项的序号。由于翻页机制，总有一些项目不能立刻显示出来，只有通过翻页才能显示出来

        Page _scrollMark;                           // 为列表显示滚动条提供的属性
        /// <summary>
        /// _scrollTop and _scrollHeight give the start and length of the scroll track, in the
        /// scroll mark's Top units.
        /// </summary>
        int _scrollTop;
        int _scrollHeight;

        Page _selectMark;                           // 用于模拟选择动画
        /// <summary>
        /// Top of the select mark on the first visible row; each further row adds _selectPitch.
        /// </summary>
        int _selectTop;
        int _selectPitch;

        /// <summary>
        /// -1 means no selection, and SetSelection skips clearing a highlight when this is
        /// negative.
        /// </summary>
        int _select = -1;                           // 用户选取的项

        AdvancedImage _scrollTopArrow;
        AdvancedImage _scrollBottomArrow;

        /// <summary>
        /// When false, UpdateScroll leaves the scroll mark's Height alone and only moves its Top.
        /// </summary>
        private bool _modifyScrollHeight = true;

        /// <summary>
        /// Stores layout settings only and does not touch _count, _pointer or the animation arrays,
        /// so Reset is still needed before the list is updated.
        /// </summary>
        public void Init(int slotCount, Page scrollMark, int scrollTop, int scrollHeight, Page selectMark, int selectTop, int selectPitch, bool modifyscrollheight)
        {
            _slotCount = slotCount;
            _scrollMark = scrollMark;
            _scrollTop = scrollTop;
            _scrollHeight = scrollHeight;
            _selectMark = selectMark;
            _selectTop = selectTop;
            _selectPitch = selectPitch;
            _modifyScrollHeight = modifyscrollheight;
        }

        public void Init(int slotCount, Page scrollMark, int scrollTop, int scrollHeight, Page selectMark, int selectTop, int selectPitch, AdvancedImage scrollTopArrow, AdvancedImage scrollBottomArrow, bool modifyscrollheight)
        {
            _slotCount = slotCount;
            _scrollMark = scrollMark;
            _scrollTop = scrollTop;
            _scrollHeight = scrollHeight;
            _selectMark = selectMark;
            _selectTop = selectTop;
            _selectPitch = selectPitch;
            _scrollTopArrow = scrollTopArrow;
            _scrollBottomArrow = scrollBottomArrow;
            _modifyScrollHeight = modifyscrollheight;

            // Both arrows are drawn in Gray render mode, and a GrayAnimationControl is started on
            // them later when a page scroll happens.
            if (_scrollTopArrow != null)
            {
                _scrollTopArrow.RenderMode = AdvancedImage.ERenderMode.Gray;
               
            }

            if (_scrollBottomArrow != null)
            {
                _scrollBottomArrow.RenderMode = AdvancedImage.ERenderMode.Gray;
            }

            // Arrow visibility reflects whatever _pointer and _count hold at this moment. Before
            // any Reset both are zero, so the top arrow is hidden and the bottom arrow is hidden
            // only when _slotCount is also zero.
            if (_scrollTopArrow != null)
            {
                if (_pointer == 0)
                    _scrollTopArrow.Visible = false;
                else
                    _scrollTopArrow.Visible = true;
            }

            if (_scrollBottomArrow != null)
            {
                if (_pointer == _count - _slotCount)
                    _scrollBottomArrow.Visible = false;
                else
                    _scrollBottomArrow.Visible = true;
            }
        }

        // 通用的动画进度表
        // 其中Index = 模拟控件在动画序列中进行的程度（0-1对1-0）
        public float AnimSpeedFactor
        {
            get { return _animSpeedFactor; }
            set { _animSpeedFactor = value; }
        }

        /// <summary>
        /// Per-item highlight progress: Update moves each current value toward its target, which
        /// SetSelection sets to 0 or 1. Reset creates both arrays and only ever grows them, so they
        /// can hold more entries than _count.
        /// </summary>
        private float[] _currentAnimDatas = null;
        private float[] _targetAnimDatas = null;

        /// <summary>
        /// Returns the live array, not a copy; only the first Count entries belong to the present
        /// list.
        /// </summary>
        public float[] CurrentAnimDatas
        {
            get { return _currentAnimDatas; }
        }

        // 在控件中更新动画（只有从0到1，或从1到0的唯一进度）
        public void Update(float deltaTime, IGameInput gameInput)
        {
            // Cancel and Option are handled before the empty-list and zero-deltaTime return below,
            // so the back action works even with no items. gameInput.Clear() is called before the
            // sound and the handler run.
            if (OnBPressed != null)
            {
                if (gameInput.GetKeyPressed(GameKeys.Cancel)||gameInput.GetKeyPressed(GameKeys.Option))
                {
                    gameInput.Clear();

                    if (SoundBack != ""&&SoundPlayEventHanlder!=null)
                    {
                        SoundPlayEventHanlder.Invoke(this, SoundBack, 0);
                    }
                    OnBPressed.Invoke(this, null, -1);
                }
            }
            // Nothing below, including Confirm handling, runs for an empty list or when deltaTime
            // is exactly 0.
            if (_count <= 0 || deltaTime == 0.0f) return;

            // Each value eases toward its target by deltaTime*AnimSpeedFactor and is clamped so it
            // never passes the target: with factor 4 and deltaTime 0.1, a value of 0.9 heading to
            // 1 stops at 1, not 1.3.
            for (int i = 0; i < _count; ++i)
            {
                if (_currentAnimDatas[i] > _targetAnimDatas[i])
                    _currentAnimDatas[i] = System.Math.Max(_currentAnimDatas[i] - deltaTime * AnimSpeedFactor, _targetAnimDatas[i]);
                else if (_currentAnimDatas[i] < _targetAnimDatas[i])
                    _currentAnimDatas[i] = System.Math.Min(_currentAnimDatas[i] + deltaTime * AnimSpeedFactor, _targetAnimDatas[i]);
            }

            // Find out if need browsing
            if (_count > 1)		// 至少两行才能翻页
            {
                // Holding Up or Down takes priority; the page keys are only looked at when neither
                // is pressed.
                if (gameInput.GetKeyPressed(GameKeys.Up) || gameInput.GetKeyPressed(GameKeys.Down))
                {
                    _browseTimer += deltaTime;

                    // The first qualifying frame fires at once because the timer was left at
                    // _browseDelayTime; after that a held key steps once per _browseDelayTime. The
                    // select sound plays even when the selection is already at an end and does not
                    // move.
                    if (_browseTimer >= _browseDelayTime)
                    {
                        if (SoundPlayEventHanlder != null&&SoundSelect!="")
                        {
                            SoundPlayEventHanlder.Invoke(null, SoundSelect, _select);
                        }
                        _browseTimer -= _browseDelayTime;

                        // Get pagechanged and fromupper varibles
                        bool fromupper = false;
                        bool pagechanged = false;
                        // lastpointer is captured before SetSelection, because SetSelection itself
                        // scrolls _pointer; pagechanged compares against it.
                        int lastpointer = _pointer;

                        if (gameInput.GetKeyPressed(GameKeys.Up) && _select > 0)
                        {
                            SetSelection(_select - 1);

                            // SetSelection has already scrolled _pointer up if the new selection
                            // was above the window, so this is true exactly when the selection now
                            // sits on the top visible row. The Min below leaves _pointer as
                            // SetSelection set it.
                            fromupper = _select <= _pointer;
                            _pointer = System.Math.Min(_select, _pointer);

                            pagechanged = !(lastpointer == _pointer);
                        }
                        else if (gameInput.GetKeyPressed(GameKeys.Down) && _select < _count - 1)
                        {
                            SetSelection(_select + 1);

                            // True when the selection is on the bottom visible row. With
                            // _slotCount 5 and _pointer 0, moving to item 4 gives 4-5+1 = 0 >= 0.
                            // Moving to item 5 makes SetSelection raise _pointer to 1, and 1 >= 1
                            // again.
                            fromupper = _select - _slotCount + 1 >= _pointer;
                            _pointer = System.Math.Max(_select - _slotCount + 1, _pointer);

                            pagechanged = !(lastpointer == _pointer);
                        }

                        // Overwrites the Top that SetSelection's UpdateScroll just set. It spreads
                        // the free track length over count-1 steps, so the last item puts the mark
                        // flush with the track end. Example: track 100, mark 20, 11 items, item 5
                        // gives 80*5/10 = 40. Inside this branch count-1 is at least 1.
                        if (_scrollMark != null)
                            _scrollMark.Top = _scrollTop + (_scrollHeight-_scrollMark.Height) * _select / (_count - 1);

                        // The top arrow is hidden on the first page. Otherwise it shows, and it
                        // gets a GrayAnimationControl only on a frame where Up actually scrolled
                        // the window.
                        if (_scrollTopArrow != null)
                        {
                            if (_pointer == 0)
                            {
                                _scrollTopArrow.Visible = false;
                            }
                            else
                            {
                                _scrollTopArrow.Visible = true;
                                if (gameInput.GetKeyPressed(GameKeys.Up))
                                {
                                    if (pagechanged)
                                        new GUIEngine.AnimationControl.GrayAnimationControl(_scrollTopArrow, 0.5f, 1);
                                }
                            }

                        }

                        if (_scrollBottomArrow != null)
                        {
                            // Uses >= so the bottom arrow is also hidden when every item fits and
                            // count - slotCount is negative.
                            if (_pointer >= _count - _slotCount)
                            {
                                _scrollBottomArrow.Visible = false;
                            }
                            else
                            {
                                _scrollBottomArrow.Visible = true;
                                if (gameInput.GetKeyPressed(GameKeys.Down))
                                {
                                    if (pagechanged)
                                        new GUIEngine.AnimationControl.GrayAnimationControl(_scrollBottomArrow, 0.5f, 1);
                                }
                            }
                        }

                        // Puts the select mark on the selection's row inside the window:
                        // _selectTop 40, pitch 30, _select 7, _pointer 5 gives 40 + 2*30 = 100.
                        if (_selectMark != null)
                            _selectMark.Top = _selectTop + (_select - _pointer) * _selectPitch;

                        // Notify user
                        OnListBoxUpdate(this.Tag, this.TagInt, _pointer, _select, fromupper);
                    }
                }
                else
                {
                    // PageUp/PageDown share the same timer, and the timer is primed only when none
                    // of the four browse keys is pressed.
                    PageUpOrDown(deltaTime, gameInput);
                    if (!gameInput.GetKeyPressed(GameKeys.PageUp) && !gameInput.GetKeyPressed(GameKeys.PageDown))
                        _browseTimer = _browseDelayTime;
                }
            }
            
            // Confirm is not paced by the browse timer. OnSelect receives this list, its Tag and
            // the current selection.
            if (OnSelect != null && gameInput.GetKeyPressed(GameKeys.Confirm))
            {
                if (SoundConfirm!=""&&SoundPlayEventHanlder!=null)
                {
                    SoundPlayEventHanlder.Invoke(this, SoundConfirm, _select);
                }
                OnSelect(this, Tag, _select);
            }
        }

        /// <summary>
        /// Steps a whole page per browse interval. Unlike Up/Down, it sets _pointer from the
        /// pre-move pointer, so the window jumps by _slotCount and, unless clamped, the selection
        /// keeps its row. Example: _slotCount 5, _pointer 8, _select 10 on PageUp gives select 5
        /// and pointer 3. The count-1 divisor below needs at least two items, which Update checks
        /// before calling.
        /// </summary>
        public void PageUpOrDown(float deltaTime, IGameInput gameInput)
        {
            if (gameInput.GetKeyPressed(GameKeys.PageUp) || gameInput.GetKeyPressed(GameKeys.PageDown))
            {
                _browseTimer += deltaTime;

                if (_browseTimer >= _browseDelayTime)
                {
                    if (SoundPlayEventHanlder != null &&SoundSelect!="")
                    {
                        SoundPlayEventHanlder.Invoke(null, SoundSelect, _select);
                    }
                    _browseTimer -= _browseDelayTime;

                    bool fromupper = false;
                    bool pagechanged = false;
                    int lastpointer = _pointer;

                    if (gameInput.GetKeyPressed(GameKeys.PageUp) && _select > 0)
                    {
                        int newSelect = SelectIndex - _slotCount;
                        SetSelection(newSelect >= 0 ? newSelect : 0);

                        fromupper = _select < _pointer;
                        // Replaces the pointer chosen by SetSelection with a full page step from
                        // lastpointer, clamped at 0.
                        _pointer = lastpointer - _slotCount;
                        _pointer = System.Math.Max(0, _pointer);

                        pagechanged = !(lastpointer == _pointer);
                    }
                    else if (gameInput.GetKeyPressed(GameKeys.PageDown) && _select < _count - 1)
                    {
                        int newSelect = _select + _slotCount;
                        SetSelection(newSelect < _count ? newSelect : _count - 1);

                        fromupper = _select - _slotCount + 1 > _pointer;
                        // Example: 12 items, _slotCount 5, _pointer 0, _select 2 gives select 7
                        // and pointer Min(7, 12-5) = 5. When all items fit (count <= slotCount)
                        // the pointer stays 0.
                        _pointer = lastpointer + _slotCount;
                        _pointer = _count - _slotCount <= 0 ? 0 :
                                   System.Math.Min(_count - _slotCount, _pointer);

                        pagechanged = !(lastpointer == _pointer);
                    }

                    if (_scrollTopArrow != null)
                    {
                        if (_pointer == 0)
                        {
                            _scrollTopArrow.Visible = false;
                        }
                        else
                        {
                            _scrollTopArrow.Visible = true;
                            if (gameInput.GetKeyPressed(GameKeys.PageUp))
                            {
                                if (pagechanged)
                                    new GUIEngine.AnimationControl.GrayAnimationControl(_scrollTopArrow, 0.5f, 1);
                            }
                        }
                    }

                    if (_scrollBottomArrow != null)
                    {
                        if (_pointer >= _count - _slotCount)
                        {
                            _scrollBottomArrow.Visible = false;
                        }
                        else
                        {
                            _scrollBottomArrow.Visible = true;
                            if (gameInput.GetKeyPressed(GameKeys.PageDown))
                            {
                                if (pagechanged)
                                    new GUIEngine.AnimationControl.GrayAnimationControl(_scrollBottomArrow, 0.5f, 1);
                            }
                        }
                    }

                    // Update markpage
                    if (_scrollMark != null)
                        _scrollMark.Top = _scrollTop + (_scrollHeight - _scrollMark.Height) * _select / (_count - 1);

                    if (_selectMark != null)
                        _selectMark.Top = _selectTop + (_select - _pointer) * _selectPitch;

                    OnListBoxUpdate(this.Tag, this.TagInt, _pointer, _select, fromupper);
                }
            }
        }

        /// <summary>
        /// pointer is the first visible index and select is the selected index. Update and
        /// PageUpOrDown pass their fromupper flag as the last argument, while Refresh passes true.
        /// </summary>
        public delegate void OnListBoxUpdateEvent(object tag, int intTag, int pointer, int select,bool pageChange);

        public OnEvent OnSelect;
        public OnListBoxUpdateEvent OnListBoxUpdate;

        public float BrowseDelayTime
        {
            get { return _browseDelayTime; }
            set { _browseDelayTime = value; }
        }

        public void Reset(int count)
        {
            Reset(count, false);
        }

        public void Reset(int count,bool keepPointer)
        {
            // The arrays are reallocated only when too small and never shrink. The loop zeroes
            // just the first count entries, so every item starts unhighlighted and item 0 eases in
            // rather than snapping.
            _count = count;
            if (keepPointer == false)
                _pointer = 0;
            if (_currentAnimDatas == null || _currentAnimDatas.Length < count)
            {
                _currentAnimDatas = new float[count];
                _targetAnimDatas = new float[count];
            }

            for (int i = 0; i < count; ++i)
            {
                _currentAnimDatas[i] = 0.0f;
                _targetAnimDatas[i] = 0.0f;
            }

            // Selects item 0, or -1 when the list is empty; SetSelection then scrolls _pointer so
            // that selection is in view.
            SetSelection(count > 0 ? 0 : -1);
        }

        public void SetSelection(int index)
        {
            SetSelection(index, false);
        }

        /// <summary>
        /// Moves the highlight target from the old selection to index; with resetAnimNow both
        /// values snap instead of easing in Update. index is used directly as an array index, so it
        /// must be -1 or lie within the animation arrays.
        /// </summary>
        public void SetSelection(int index, bool resetAnimNow)
        {
            if (_select >= 0)
            {
                _targetAnimDatas[_select] = 0.0f;
                if (resetAnimNow)
                    _currentAnimDatas[_select] = 0.0f;
            }

            if (index >= 0)
            {
                _targetAnimDatas[index] = 1.0f;
                if (resetAnimNow)
                    _currentAnimDatas[index] = 1.0f;
            }

            _select = index;

            // Scrolls by the least amount that brings the selection into the window: _slotCount 5,
            // _pointer 0, index 6 gives _pointer 2. An index of -1 gives Max(0, -1) = 0.
            if (_select < _pointer)
            {
                _pointer = System.Math.Max(0, _select);
            }
            else if (_pointer + _slotCount <= _select)
            {
                _pointer = _select - _slotCount + 1;
            }

            UpdateScroll();
        }

        private void UpdateScroll()
        {
            // Update the visuals at last
            if (_scrollMark != null)
            {
                if (_count <= 0)
                {
                    if (_modifyScrollHeight)
                        _scrollMark.Height = _scrollHeight;
                    _scrollMark.Top = _scrollTop;
                }
                else
                {
                    // The mark height is the visible fraction of the track: track 100, _slotCount
                    // 5 and 20 items gives 25, while 3 items gives the full 100. Top moves by
                    // _scrollHeight*_select/_count, so item 10 of 20 sits at +50.
                    if (_modifyScrollHeight)
                        _scrollMark.Height = _scrollHeight * System.Math.Min(_count, _slotCount) / _count;
                    _scrollMark.Top = _scrollTop + _scrollHeight * _select / _count;
                }

                // The mark's first child is resized along with it, so its drawn part follows the
                // new height.
                if (_scrollMark.ChildCount != 0)
                    _scrollMark.GetChild(0).Height = _scrollMark.Height;
            }

            if (_selectMark != null)
                _selectMark.Top = _selectTop + (_select - _pointer) * _selectPitch;
        }

        /// <summary>
        /// Re-sends the current pointer and selection without changing them, so the caller can
        /// redraw after its own data changes.
        /// </summary>
        public void Refresh()
        {
            // Update the visuals at last
            if (OnListBoxUpdate != null)
                OnListBoxUpdate(this.Tag, this.TagInt, _pointer, _select, true);
        }

        public int SlotCount
        {
            get { return _slotCount; }
        }

        public int SelectIndex
        {
            get { return _select; }
        }

        public int Count
        {
            get { return _count; }
        }

        public int CurrentPointer
        {
            get { return _pointer; }
            // Sets the first visible index directly, without clamping or moving the marks or
            // arrows; the next move or Refresh uses the new value.
            set { _pointer = value; }
        }
    }
}
