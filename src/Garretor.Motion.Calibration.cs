/*
 * Copies five axis positions between named fields and a five-slot array in one fixed order, X, Y,
 * Z, A, C, so both directions map the same index to the same axis.
 */
namespace Garretor.Motion.Calibrations
{
    public struct M_StructExchangeArray
    {
        /// <summary>
        /// 取數據值之陣列
        /// </summary>
        /*************************
         *            Y_positon X
         *             Motor_Array[1]
         * X_positon Y  Z          Z_positon
         *             A   C
         *          A_positon C_positon
         *******************************************/
        public double X_positon;
        public double Y_positon;
        public double Z_positon;
        public double C_positon;
        public double A_positon;
        /// <summary>
        /// Never allocated here and null by default, so ArrayToStruct throws unless a caller
        /// assigns an array of at least five elements first.
        /// </summary>
        public double[] Motor_Array;
        /// <summary>
        /// 數據結構堆疊至陣列內
        /// </summary>
        /// <returns>取得檢視之值</returns>
        public double[] StructToArray()
        {
            // A new array is built on each call, and Motor_Array is left untouched.
            double[] Array_value = new double[5];

            Array_value[0] = this.X_positon;
            Array_value[1] = this.Y_positon;
            Array_value[2] = this.Z_positon;
            // A takes index 3 and C index 4, unlike the field declaration order; ArrayToStruct
            // reads the same order, so values round-trip.
            Array_value[3] = this.A_positon;
            Array_value[4] = this.C_positon;


            return Array_value;

        }

        /// <summary>
        /// 自陣列，更新結構中之資料內容，
        /// 用於數據從AB PLC區，先接收到M_StructExchangeArray架構內來，後，
        /// 才進行額外之數據轉換，如將mm數值轉換之類的，如果沒有，就不用。
        /// 再進行數據更新至，AB PLC區內來
        /// </summary>
        public void ArrayToStruct()
        {
            // From AB PLC
            this.X_positon = this.Motor_Array[0];
            this.Y_positon = this.Motor_Array[1];
            this.Z_positon = this.Motor_Array[2];
            // Any elements beyond index 4 are ignored.
            this.A_positon = this.Motor_Array[3];
            this.C_positon = this.Motor_Array[4];
        }
    }
}
