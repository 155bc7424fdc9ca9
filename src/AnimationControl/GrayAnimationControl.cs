/*
 * Switches an AdvancedImage to Normal render mode as soon as the control is built, then adds up
 * the time passed to UpdateImpl. Once that time exceeds TotalTime, it disposes itself and sets the
 * image back to Gray. Stop does the same at once, Revert sets Gray without disposing, and Start
 * does nothing.
 */
namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// 灰色图片闪烁控制器：在其时间内显示彩色图片，然后恢复为灰色。
    /// Shows a gray image in colour for its time, then puts it back to gray.
    /// </summary>
    public class GrayAnimationControl : AnimationControl
    {
        private AdvancedImage _image;
        private float _currenttime;

        public GrayAnimationControl(AdvancedImage image, float totalTime, float cycleTime)
            : base(totalTime, cycleTime)
        {
            _image = image;
            _image.RenderMode = AdvancedImage.ERenderMode.Normal;
            _currenttime = 0;
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
            _image.RenderMode = AdvancedImage.ERenderMode.Gray;
        }

        protected override void UpdateImpl(float deltatime)
        {
            _currenttime += deltatime;
            // The test is strictly greater, so an update that brings the sum exactly to TotalTime
            // does not end the control yet.
            if (_currenttime > TotalTime)
            {
                Dispose();
                _image.RenderMode = AdvancedImage.ERenderMode.Gray;
            }
        }

        public override void Revert()
        {
            _image.RenderMode = AdvancedImage.ERenderMode.Gray;
        }
    }
}
