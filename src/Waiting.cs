namespace ZCustomControl.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    /// <summary>
    /// 等待中的控件
    /// </summary>
    public class Waiting : Control
    {
        #region 内部成员

        /// <summary>
        /// 圆形坐标中各个刻度的余弦值
        /// </summary>
        private double[] _cosValueArray = null;

        /// <summary>
        /// 圆形坐标中各个刻度的正弦值
        /// </summary>
        private double[] _sinValueArray = null;

        /// <summary>
        /// 画布
        /// </summary>
        private Canvas _canvas = null;

        /// <summary>
        /// 小圆点集合
        /// </summary>
        private List<Shape> _dotList = null;

        /// <summary>
        /// 动画的计时器
        /// </summary>
        private DispatcherTimer _animationTimer = null;

        /// <summary>
        /// 第一个点的刻度下标
        /// </summary>
        private int _firstDotPositionIndex = 0;
        #endregion

        #region 属性和依赖属性定义

        /// <summary>
        /// 忙碌中依赖属性
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(
            "IsBusy",
            typeof(bool),
            typeof(Waiting),
            new PropertyMetadata(false, OnIsBusyPropertyChangedCallback));

        /// <summary>
        /// 等待提示文本依赖属性
        /// </summary>
        public static readonly DependencyProperty BusyTipTextProperty =
            DependencyProperty.Register(
            "BusyTipText",
            typeof(string),
             typeof(Waiting),
            new PropertyMetadata("业务繁忙，请等待..."));

        /// <summary>
        /// 刻度总数依赖属性
        /// </summary>
        public static readonly DependencyProperty RegionCountProperty =
            DependencyProperty.Register(
            "RegionCount",
            typeof(int),
            typeof(Waiting),
            new PropertyMetadata(16, OnRegionCountPropertyChangedCallback));

        /// <summary>
        /// 小圆点数依赖属性
        /// </summary>
        public static readonly DependencyProperty DotCountProperty =
            DependencyProperty.Register(
            "DotCount",
            typeof(int),
            typeof(Waiting),
            new PropertyMetadata(9));

        /// <summary>
        /// 小圆点颜色依赖属性
        /// </summary>
        public static readonly DependencyProperty DotForegroundProperty =
            DependencyProperty.Register(
            "DotForeground",
            typeof(Brush),
            typeof(Waiting),
            new PropertyMetadata(new SolidColorBrush(Colors.White)));

        /// <summary>
        /// 小圆点半径依赖属性
        /// </summary>
        public static readonly DependencyProperty DotRadiusProperty =
            DependencyProperty.Register(
            "DotRadius",
            typeof(double),
            typeof(Waiting),
            new PropertyMetadata(6.0, OnDotRadiusPropertyChangedCallback));

        /// <summary>
        /// 大圆半径依赖属性
        /// </summary>
        public static readonly DependencyProperty CircleRadiusProperty =
            DependencyProperty.Register(
            "CircleRadius",
            typeof(double),
            typeof(Waiting),
            new PropertyMetadata(60.0, OnCircleRadiusPropertyChangedCallback));

        /// <summary>
        /// 忙碌中
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// 等待提示文本
        /// </summary>
        public string BusyTipText
        {
            get { return (string)GetValue(BusyTipTextProperty); }
            set { SetValue(BusyTipTextProperty, value); }
        }

        /// <summary>
        /// 刻度总数
        /// </summary>
        public int RegionCount
        {
            get { return (int)GetValue(RegionCountProperty); }
            set { SetValue(RegionCountProperty, value); }
        }

        /// <summary>
        /// 小圆点数
        /// </summary>
        public int DotCount
        {
            get { return (int)GetValue(DotCountProperty); }
            set { SetValue(DotCountProperty, value); }
        }

        /// <summary>
        /// 小圆点颜色
        /// </summary>
        public Brush DotForeground
        {
            get { return (Brush)GetValue(DotForegroundProperty); }
            set { SetValue(DotForegroundProperty, value); }
        }

        /// <summary>
        /// 小圆点半径
        /// </summary>
        public double DotRadius
        {
            get { return (double)GetValue(DotRadiusProperty); }
            set { SetValue(DotRadiusProperty, value); }
        }

        /// <summary>
        /// 大圆半径
        /// </summary>
        public double CircleRadius
        {
            get { return (double)GetValue(CircleRadiusProperty); }
            set { SetValue(CircleRadiusProperty, value); }
        }

        #endregion

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static Waiting()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Waiting), new FrameworkPropertyMetadata(typeof(Waiting)));
        }

        #region 重写父类方法

        /// <summary>
        /// 应用的模板
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Template parts are looked up first, so that UpdateCanvasSize and InitDots below have
            // a canvas to work on.
            base.OnApplyTemplate();
            _canvas = GetTemplateChild("PART_Canvas") as Canvas;
            if (_canvas != null)
            {
                UpdateCanvasSize();

                _canvas.Loaded += new RoutedEventHandler(canvas_Loaded);
                _canvas.Unloaded += new RoutedEventHandler(canvas_Unloaded);
            }

            // The sine and cosine tables must exist before the timer can tick, because the tick
            // handler reads them through SetPosition.
            InitRegionPositionFactors();
            InitAnimationTimer();

            InitDots();

            // If the control is not busy when the template is applied, it starts out hidden. The
            // IsBusy callback is what shows it again later.
            if (IsBusy)
            {
                Start();
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 是否忙碌属性改变时的回调
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">事件</param>
        private static void OnIsBusyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Waiting wait = d as Waiting;
            if (wait == null)
            {
                return;
            }
            bool isBusy = (bool)e.NewValue;
            if (isBusy)
            {
                // Showing the control and starting the timer always happen together, as do hiding
                // and stopping, so a hidden control never keeps ticking.
                wait.Visibility = Visibility.Visible;
                wait.Start();
            }
            else
            {
                wait.Visibility = Visibility.Collapsed;
                wait.Stop();
            }
        }

        /// <summary>
        /// 小圆点的半径属性改变时的回调
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">事件</param>
        private static void OnDotRadiusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Waiting wait = d as Waiting;
            // The callback can fire before OnApplyTemplate has found the canvas. In that case the
            // size is applied later, in OnApplyTemplate.
            if (wait == null || wait._canvas == null)
            {
                return;
            }
            wait.UpdateCanvasSize();
        }

        /// <summary>
        /// 半径属性改变时的回调
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">事件</param>
        private static void OnCircleRadiusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Waiting wait = d as Waiting;
            if (wait == null || wait._canvas == null)
            {
                return;
            }
            wait.UpdateCanvasSize();
        }

        /// <summary>
        /// 刻度总数属性改变时的回调
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">事件</param>
        private static void OnRegionCountPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Waiting wait = d as Waiting;
            // Before OnApplyTemplate there are no tables yet; they are built there at the new count.
            if (wait == null || wait._sinValueArray == null)
            {
                return;
            }
            wait.InitRegionPositionFactors();
        }

        /// <summary>
        /// 画布被卸载事件
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void canvas_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer is stopped when the canvas leaves the visual tree, and restarted in
            // canvas_Loaded only if the control is still busy.
            Stop();
        }

        /// <summary>
        /// 画布被加载
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void canvas_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsBusy)
            {
                Start();
            }
        }

        /// <summary>
        /// 动画的计时器的时间到达
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void _animationTimer_Tick(object sender, System.EventArgs e)
        {
            //下一个移动的刻度下标
            UpdateFirstDotPositionIndex();

            //设置每个点的位置
            for (int i = 0; i < _dotList.Count; i++)
            {
                // Every tick moves the whole ring one step forward. Each dot trails the first dot
                // by its own index.
                SetPosition(_dotList[i], i);
            }
        }

        /// <summary>
        /// 更新画布的大小
        /// </summary>
        private void UpdateCanvasSize()
        {
            if (_canvas == null)
            {
                return;
            }
            // The dots are positioned by their top-left corner, so the canvas is widened by one
            // dot diameter to fit a dot at either edge. With the defaults, (6 + 60) * 2 = 132.
            _canvas.Width = (DotRadius + CircleRadius) * 2;
            _canvas.Height = (DotRadius + CircleRadius) * 2;
        }

        /// <summary>
        /// 初始化小圆点
        /// </summary>
        private void InitDots()
        {
            _dotList = new List<Shape>();

            //透明度梯度
            double dif = (double)1 / DotCount;

            for (int i = 0; i < DotCount; i++)
            {
                Ellipse dot = new Ellipse();
                dot.Name = "Dot" + i.ToString();

                dot.Width = DotRadius * 2;
                dot.Height = DotRadius * 2;

                dot.Stretch = Stretch.Fill;
                dot.Fill = DotForeground;
                // Dot 0 is fully opaque and leads the ring; later dots fade out behind it.
                dot.Opacity = 1 - i * dif;
                _dotList.Add(dot);
                // Each dot goes into the list, which the tick handler walks by index, and onto the
                // canvas, which draws it, when the template has one.
                if (_canvas != null)
                {
                    _canvas.Children.Add(dot);
                }
            }
        }

        /// <summary>
        /// 初始化所有刻度位置的的坐标系信息
        /// </summary>
        private void InitRegionPositionFactors()
        {
            //我们认为0和pi,表示的意思是第一个刻度的位置
            //当然这个值也可以为2pi,3pi等等，只不过从2pi就开始死循环了
            _sinValueArray = new double[RegionCount];
            // Index 0 is the top of the circle (angle 0). Indices 1..RegionCount/2 run down one
            // side, and their mirror images at RegionCount - i are filled in at 2π - angle.
            _cosValueArray = new double[RegionCount];

            //当前为坐标系0的位置
            _sinValueArray[0] = 0;
            _cosValueArray[0] = 1;

            //一共移动的点的个数
            int halfRegionCount = RegionCount / 2;
            // A share evenShare (20%) of the half turn is spread evenly over the steps. The other
            // 80% grows with each step, so the dots speed up as they go down.
            double evenShare = 0.2;

            double evenStep = Math.PI * evenShare / halfRegionCount;
            // Example with the default 16 regions: halfRegionCount = 8, evenStep = 0.2π/8 ≈ 0.0785,
            // and growingStep = 0.8π/36 ≈ 0.0698. At i = 8 the angle is 36·growingStep + 8·evenStep
            // = π, the bottom of the circle.
            double growingStep = Math.PI * (1 - evenShare) / (halfRegionCount * (1 + halfRegionCount) / 2);

            for (int i = 1; i <= halfRegionCount; i++)
            {
                // i * (1 + i) is always even, so the integer division by 2 loses nothing.
                double angle = i * (1 + i) / 2 * growingStep + evenStep * i;
                _sinValueArray[i] = Math.Sin(angle);
                // When RegionCount is even and i == halfRegionCount, this writes to the same slot as
                // index i, with an equal value.
                _sinValueArray[RegionCount - i] = Math.Sin(Math.PI + Math.PI - angle);
                _cosValueArray[i] = Math.Cos(angle);
                _cosValueArray[RegionCount - i] = Math.Cos(Math.PI + Math.PI - angle);
            }
        }

        /// <summary>
        /// 初始化动画的计时器
        /// </summary>
        private void InitAnimationTimer()
        {
            // A timer from an earlier template is stopped, so it does not keep ticking beside the
            // new one.
            Stop();
            _animationTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            // At 63 ms per step, the default 16 regions make one full turn in about one second.
            _animationTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 63);
            _animationTimer.Tick += new System.EventHandler(_animationTimer_Tick);
        }

        /// <summary>
        /// 开始
        /// </summary>
        private void Start()
        {
            if (_animationTimer != null)
            {
                _animationTimer.Start();
            }
        }

        /// <summary>
        /// 更新第一个点的位置下标
        /// </summary>
        private void UpdateFirstDotPositionIndex()
        {
            _firstDotPositionIndex++;
            // The index wraps back to 0 after RegionCount - 1, which keeps it a valid index into
            // the tables.
            if (_firstDotPositionIndex > RegionCount - 1)
            {
                _firstDotPositionIndex = 0;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        private void Stop()
        {
            if (_animationTimer != null)
            {
                _animationTimer.Stop();
            }
        }

        /// <summary>
        /// 通过小圆点下标获取相应的刻度坐标下标
        /// </summary>
        /// <param name="dotIndex">小圆点下标</param>
        /// <returns>刻度坐标下标</returns>
        private int GetDotPositionIndex(int dotIndex)
        {
            // RegionCount is added so the modulo result is never negative while dotIndex ≤
            // RegionCount. For example, first = 0 and dot 3 with 16 regions gives (0 - 3 + 16) %
            // 16 = 13.
            return (_firstDotPositionIndex - dotIndex + RegionCount) % RegionCount;
        }

        /// <summary>
        /// 设置元素的位置
        /// </summary>
        /// <param name="element">元素</param>
        /// <param name="dotIndex">小圆点下标</param>
        private void SetPosition(UIElement element, int dotIndex)
        {
            //拿到当前点对应的位置下标
            int dotPositionIndex = GetDotPositionIndex(dotIndex);
            //计算x值
            double x = CircleRadius + CircleRadius * _sinValueArray[dotPositionIndex];
            //计算Y值
            double y = CircleRadius * (1 - _cosValueArray[dotPositionIndex]);
            element.SetValue(Canvas.LeftProperty, x);
            element.SetValue(Canvas.TopProperty, y);
        }

        #endregion
    }
}
