using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Garretor.Motion.Calibrations
{
    /// <summary>
    /// Entry points into calibration.dll, all StdCall. The private externs are reached through the
    /// *Dot wrappers, which turn PositionArray values into the flat double arrays the native side
    /// takes. Each wrapper returns 1 only when the native call returns exactly 1; any other native
    /// result comes back as 0.
    /// </summary>
    public static class CaliFunction
    {
        #region
        // 相机标定参数拟合
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  相机标定参数拟合
         * @param  filename char* 图片文件名*
         * @param  Pixelerror double* 
         */
        public extern static int RunCameraCalibration(string filename, double[] Pixelerror);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  比较图片和当前设定图片宽高是否一致
         * @param  Pixel byte* RGB像素值
         * @param  height int 
         * @param  width int 
         */
        public extern static int CameraDataIsOk(byte[] Pixel, int height, int width);


        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  简易获取标定数据: 相机内外参，变换矩阵等。
         * @param  Cali_poztion  为当前位置坐标(毫米-度)
         * @param  Pixel byte* 存储像素
         * @param  height int 
         * @param  width int 
         * @retval 成功（1），失败（0）
         */
        private extern static int GetCameraCaliData(Double[] Cali_poztion, byte[] Pixel, int height, int width);

        /**
 * @brief  相机简易标定的工具--把数据存储到工程目录文本,训练得到色彩模型,并计算出相机的内外参数矩阵
 * @param  filename char*
 * @retval 成功（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadCameraData(string filename);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  标定控制台工具--自动生成拍照点位
         * @param  num_point int
         * @param  axis5 double*
         * @param  Target_width double
         * @param  A_axis double*
         * @param  C_axis double*
         * @param  X double*
         * @retval 成功（1），失败（0）
         */
        private static extern int Generate_PhotoPositon(int num_point, int sizeof_ref_axis5, double[] ref_axis5, double Target_width, double[] A_axis, double[] C_axis, int sizeof_X, double[] X);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  对标定简易标定获取当前设备的标定数据 机器人标定
         * @param  xyzac_poztion  PositionArray
         * @param  bytes char* 
         * @param  height int 
         * @param  width int 
         * @retval 成功返回（1），失败（0）
         */
        private static extern int GetRobotCaliData(Double[] xyzac_poztion, byte[] bytes, int height, int width);

        /**
 * @brief  机器人标定函数
 * @param  Station_ID int
 * @param  FiePath char*
 * @param  mean_error_arr double* 
 * @param  max_error_arr double* 
 * @retval 成功返回（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int RobotCaliFun(int Station_ID, string FiePath, double[] mean_error_arr, double[] max_error_arr);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  对标定测高仪数据
         * @param  Station_ID int
         * @param  Num_point int
         * @param  sizeof_AltimeterData int
         * @param  AltimeterData double*
         * @retval 成功返回（1），失败（0）
         */
        private static extern int Save_AltimeterData(int Station_ID, int Num_point, int sizeof_AltimeterData, double[] AltimeterData);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  修改原每轴五个点位
         * @param  Station_ID int
         * @param  num_axis int
         * @param  num_point int
         * @param  axis5_5xN double*
         * @retval 成功（1），失败（0）
         */
        private static extern int Reset_Lcoef17_Npionts(int Station_ID, int num_axis, int num_point, double[] axis5_5xN);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  测厚标定工具---初始化基准好的坐标系
         * @param  Station_ID int
         * @param  Axis5_camera double*
         * @param  Axis5_Tool double*
         * @param  Axis5_Altimeter double*
         * @param  err_z double*
         * @retval 成功（1），失败（0）
         */
        private static extern int Set_Ref_Csys(int Station_ID, int sizeof_Axis, double[] Axis_camera, double[] Axis_Tool, double[] Axis_Altimeter, double[] err_z);

        /**
 * @brief  标定完要求写入机器配置文件的参数，写到结构定义的CaliData.Dat文件里
 * @param  Station_ID int
 * @param  filename char*
 * @param  ArrayNum int
 * @retval 成功（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int ReadStructData(int Station_ID, string filename, int ArrayNum);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  对TCF映射矩阵进行转换
         * @param  Station_ID int
         * @param  axis5 double*
         * @param  posdir double*
         * @retval 成功（1），失败（0）
         */
        private extern static int Axis5ToPosDir(int Station_ID, int sizeof_axis5, double[] axis5, int sizeof_posdir, double[] posdir);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int PosAngToAxis5(int Station_ID, int sizeof_pos_ang, double[] pos_ang, int sizeof_axis5, double[] axis5);

        /**
 * @brief  设置工件偏移参数
 * @param  Station_ID int
 * @param  xyz_offset double*
 * @retval 成功（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int Workpiece_Offset(int Station_ID, int sizeof_xyz_offset, double[] xyz_offset);

        /**
 * @brief  设置工具物理坐标偏移参数
 * @param  Station_ID int
 * @param  xyz_offset double*
 * @retval 成功（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int Tool_PhyAxis_Offset(int Station_ID, int sizeof_xyz_offset, double[] xyz_offset);

        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  设置机械臂五轴运动范围
         * @param  Station_ID int
         * @param  axis_ID int
         * @param  max_pos double
         * @param  min_pos double
         * @retval 成功返回（1），失败（0）
         */
        private static extern int Set_Axis_Limit(int Station_ID, int axis_ID, double max_pos, double min_pos);

        /**
 * @brief  查询机械臂五轴运动范围
 * @param  Station_ID int
 * @param  axis_ID int
 * @param  min_and_max_pos double *  [min,max]
 * @retval 成功返回（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int Get_Axis_Limit(int Station_ID, int axis_ID, double[] min_and_max_pos);

        /**
 * @brief  固定A轴偏移量运动--测面模式
 * @param  Station_ID int
 * @param  th_A double
 * @retval 成功返回（1），失败（0）
 */
        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int Lock_RotAxis_A(int Station_ID, double th_A);


        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  固定A轴和C轴偏移量运动--测高模式
         * @param  Station_ID int
         * @param  th_A double
         * @param  th_C double
         * @retval 成功返回（1），失败（0）
         */
        public extern static int Lock_RotAxis_AC(int Station_ID, double th_A, double th_C);


        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  曲线生成
         * @param  curve_type int
         * @param  key_points_num int
         * @param  key_points_array double*
         * @param  ds double
         * @param  curve_path_array double*
         * @param  curve_path_point_num int*
         * @retval 成功（1），失败（0）
         */
        public static extern int Single_Curve_Path_Generation(int curve_type, int key_points_num, double[] key_points_array, double ds, int sizeof_curve_path_array, double[] curve_path_array, int[] curve_path_point_num);


        [DllImport("calibration.dll", CallingConvention = CallingConvention.StdCall)]
        /**
         * @brief  算法接口
         * @param  Station_ID int
         * @param  Central_p double*
         * @param  Dir_angle double 
         * @param  R_circle double 
         * @param  End_angle double 
         * @param  BeginTh_raise double 
         * @param  H_raise double 
         * @param  Axis_arr double*
         * @param  effect_num_arr int* 
         * @retval 成功（1），失败（0）
         */
        public static extern int Test_fun(int Station_ID, double[] Central_p, double Dir_angle, double R_circle, double End_angle, double BeginTh_raise, double H_raise, int sizeof_Axis_arr, double[] Axis_arr, int[] effect_num_arr);
        #endregion


        #region
        public static int GetCameraCaliDataDot(PositionArray motorpoztion, byte[] Pixel, int height, int width)
        {
            // ToArray hands over the live backing array, so the native call sees and can change
            // the position's values.
            if (1 == GetCameraCaliData(motorpoztion.ToArray(), Pixel, height, width))
                return 1;
            else
                return 0;
        }
        //启动函数
        static void Main(string[] args)
        {
            PositionArray xyzac = new PositionArray();
            xyzac.X = 1;
            xyzac.Y = 2;
            xyzac.Z = 3;
            xyzac.A = 4;
            xyzac.C = 5;

            int height = 964;
            int width = 1292;
            // Three bytes per pixel, row count times column count. For example, 964 × 1292 × 3 =
            // 3,736,464 bytes. CameraDataIsOk compares image width and height against the
            // configured ones.
            byte[] Pixel = new byte[height * width * 3];
            int Pic_num = GetCameraCaliDataDot(xyzac, Pixel, height, width);
            Console.WriteLine(Pic_num);


        }
        public static int Generate_PhotoPositonDot(int Pic_num, int Axis_num, PositionArray motorpoztion, double Target_width, double[] A_axis, double[] C_axis, int PhotoPositon_length, PositionArray[] PhotoPositon)
        {

            // Five doubles per output slot. The size passed to the native side is capped at this
            // buffer length, so a larger PhotoPositon_length cannot report more room than exists.
            // For example, 4 slots give 20 doubles.
            double[] PhotoPositon_Array = new double[5 * PhotoPositon.Length];
            int sizeof_PhotoPositon = Math.Min(PhotoPositon_length, PhotoPositon_Array.Length);
            // Axis_num is passed as the length of the reference position array.
            if (1 == Generate_PhotoPositon(Pic_num, Axis_num, motorpoztion.ToArray(), Target_width, A_axis, C_axis, sizeof_PhotoPositon, PhotoPositon_Array))
            {
                // Fills every slot of PhotoPositon and creates any null entries. Each value is
                // rounded to 3 decimals and passed through float, so 12.34567 becomes about
                // 12.346.
                for (int i = 0; i < PhotoPositon_Array.Length; i += 5)
                {
                    if (PhotoPositon[i / 5] == null)
                        PhotoPositon[i / 5] = new PositionArray();
                    PhotoPositon[i/5].X = (float)Math.Round( PhotoPositon_Array[i],3);
                    PhotoPositon[i / 5].Y = (float)Math.Round(PhotoPositon_Array[i+1],3);
                    PhotoPositon[i / 5].Z = (float)Math.Round(PhotoPositon_Array[i+2],3);
                    // The native buffer holds each point as X, Y, Z, C, A, the same order as
                    // Motor_Array. That is why A is read from offset 4 and C from offset 3.
                    PhotoPositon[i / 5].A = (float)Math.Round(PhotoPositon_Array[i+4],3);
                    PhotoPositon[i / 5].C = (float)Math.Round(PhotoPositon_Array[i+3],3);
                }
                return 1;
            }
            else
                return 0;
        }

        /// <summary>
        /// Takes width before height, unlike GetCameraCaliDataDot, and passes them to the native
        /// call as height, width. Callers must follow this parameter order.
        /// </summary>
        public static int GetRobotCaliDataDot(PositionArray motorpoztion, byte[] bytes, int width, int height)
        {
            if (1 == GetRobotCaliData(motorpoztion.ToArray(), bytes, height, width))
                return 1;
            else
                return 0;
        }

        public static int Save_AltimeterDataDot(int Station_ID, int Num_point, PositionArray[] motorData)
        {
            // Num_point entries flattened at 5 doubles each, for example 3 points give 15 values.
            // motorData needs at least Num_point non-null entries, or indexing throws. Num_point 0
            // passes an empty array.
            int sizeof_MotorData = Num_point * 5;
            double[] MotorData_Array = new double[sizeof_MotorData];

            int k = 0;
            for (int i = 0; i < Num_point; i++)
            {
                // Written in X, Y, Z, C, A order to match Motor_Array.
                MotorData_Array[k++] = motorData[i].X;    // 参数X轴
                MotorData_Array[k++] = motorData[i].Y;    // 参数Y轴
                MotorData_Array[k++] = motorData[i].Z;    // 参数Z轴
                MotorData_Array[k++] = motorData[i].C;    // 参数C轴
                MotorData_Array[k++] = motorData[i].A;    // 参数A轴
            }

            if (1 == Save_AltimeterData(Station_ID, Num_point, sizeof_MotorData, MotorData_Array))
                return 1;
            else
                return 0;
        }
        public static int Reset_Lcoef17_NpiontsDot(int Station_ID, int num_axis, int num_point, PositionArray[] axis5_5xN)
        {
            // Same flattening as Save_AltimeterDataDot: num_point entries, 5 values each, in X, Y,
            // Z, C, A order. axis5_5xN must hold at least num_point non-null entries.
            int axis5_N = num_point * 5;
            double[] axis5_5xN_Array = new double[axis5_N];
            int k = 0;
            for (int i = 0; i < num_point; i++)
            {
                axis5_5xN_Array[k++] = axis5_5xN[i].X;
                axis5_5xN_Array[k++] = axis5_5xN[i].Y;
                axis5_5xN_Array[k++] = axis5_5xN[i].Z;
                axis5_5xN_Array[k++] = axis5_5xN[i].C;
                axis5_5xN_Array[k++] = axis5_5xN[i].A;
            }
            if (1 == Reset_Lcoef17_Npionts(Station_ID, num_axis, num_point, axis5_5xN_Array))
                return 1;
            else
                return 0;
        }
        public static int Set_Ref_CsysDot(int Station_ID, PositionArray Axis_camera5, PositionArray Axis_Tool, PositionArray Axis_Altimeter, double[] err_z)
        {
            // The camera position's length is passed as the size for all three position arrays.
            // This holds as long as each one still has its five-slot Motor_Array.
            if (1 == Set_Ref_Csys(Station_ID, Axis_camera5.GetLength, Axis_camera5.ToArray(), Axis_Tool.ToArray(), Axis_Altimeter.ToArray(), err_z))
                return 1;
            else
                return 0;
        }
        public static int Axis5ToPosDirDot(int Station_ID, PositionArray axis5, double[] posdir)
        {
            // posdir.Length tells the native side how much room the caller allocated for the
            // result.
            if (1 == Axis5ToPosDir(Station_ID, axis5.GetLength, axis5.ToArray(), posdir.Length, posdir))
                return 1;
            else
                return 0;
        }

        public static int PosAngToAxis5Dot(int Station_ID, double[] pos_ang, PositionArray axis5)
        {
            if (axis5 == null)
            {
                axis5 = new PositionArray();
            }
            // Results are written straight into axis5.Motor_Array, and pos_ang.Length is sent as
            // the input size.
            if (1 == PosAngToAxis5(Station_ID, pos_ang.Length, pos_ang, axis5.GetLength, axis5.Motor_Array))
            {
                return 1;
            }
            else
                return 0;
        }

        public static int Set_Axis_LimitDot(int Station_ID, int axis_ID, double max_pos, double min_pos)
        {
            // Axis IDs 4 and 5 are swapped before the native call; every other ID passes through
            // unchanged. Get_Axis_LimitDot applies the same swap, so a limit set under one ID is
            // read back under that same ID.
            if (axis_ID == 4)
            {
                axis_ID = 5;
            }
            else if (axis_ID == 5)
            {
                axis_ID = 4;
            }
            if (1 == Set_Axis_Limit(Station_ID, axis_ID, max_pos, min_pos))
            {
                return (1);
            }
            else
                return 0;
        }



        public static int Get_Axis_LimitDot(int Station_ID, int axis_ID, double[] min_and_max_pos)
        {
            // Same 4/5 swap as Set_Axis_LimitDot. Keep the two mappings identical or set and get
            // will address different axes.
            if (axis_ID == 4)
            {
                axis_ID = 5;
            }
            else if (axis_ID == 5)
            {
                axis_ID = 4;
            }

            if (1 == Get_Axis_Limit(Station_ID, axis_ID, min_and_max_pos))
            {

                return (1);
            }
            else
                return 0;
        }
        #endregion

    }

    /// <summary>
    /// Holds five axis values in one array in the order X, Y, Z, C, A. C comes before A, so index 3
    /// is C and index 4 is A. Every flattening loop and unpacking step in CaliFunction relies on
    /// this order.
    /// </summary>
    public class PositionArray
    {
        public Double[] Motor_Array;

        public PositionArray()
        {
            Motor_Array = new Double[5];
        }

        public Double X
        {
            get
            {
                return Motor_Array[0];
            }
            set
            {
                Motor_Array[0] = value;
            }
        }

        public Double Y
        {
            get
            {
                return Motor_Array[1];
            }
            set
            {
                Motor_Array[1] = value;
            }
        }

        public Double Z
        {
            get
            {
                return Motor_Array[2];
            }
            set
            {
                Motor_Array[2] = value;
            }
        }

        public Double C
        {
            get
            {
                return Motor_Array[3];
            }
            set
            {
                Motor_Array[3] = value;
            }
        }

        public Double A
        {
            get
            {
                return Motor_Array[4];
            }
            set
            {
                Motor_Array[4] = value;
            }
        }

        /// <summary>
        /// Returns the backing array itself, not a copy. Anything a native call writes into it
        /// changes X..A on this instance.
        /// </summary>
        public Double[] ToArray()
        {
            return Motor_Array;
        }

        /// <summary>
        /// Copies the first five values into the existing array instead of replacing it, so arrays
        /// already obtained through ToArray stay linked to this instance. The source must have at
        /// least five elements.
        /// </summary>
        public void ArrayTo(Double[] Motor_Array)
        {
            this.Motor_Array[0] = Motor_Array[0];
            this.Motor_Array[1] = Motor_Array[1];
            this.Motor_Array[2] = Motor_Array[2];
            this.Motor_Array[3] = Motor_Array[3];
            this.Motor_Array[4] = Motor_Array[4];
        }

        /// <summary>
        /// Five for any instance built by the constructor. Motor_Array is a public field, so code
        /// that replaces it changes this value.
        /// </summary>
        public int GetLength => Motor_Array.Length;
    }

}
