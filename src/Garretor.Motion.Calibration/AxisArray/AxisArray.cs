/*
 * Holds five axis values in one array, with X, Y, Z, C and A as named views of slots 0 to 4.
 */
namespace Garretor.Motion.Calibrations
{
    public class AxisArray
    {
        public double[] Motor_Array;

        public AxisArray()
        {
            Motor_Array = new double[5];
        }
        public double X { get { return Motor_Array[0]; } set { Motor_Array[0] = value; } }
        public double Y { get { return Motor_Array[1]; } set { Motor_Array[1] = value; } }
        public double Z { get { return Motor_Array[2]; } set { Motor_Array[2] = value; } }
        public double C { get { return Motor_Array[3]; } set { Motor_Array[3] = value; } }
        public double A { get { return Motor_Array[4]; } set { Motor_Array[4] = value; } }

        /// <summary>
        /// Returns the backing array itself, so writing to it changes X through A.
        /// </summary>
        public double[] ToArray()
        {
            return Motor_Array;
        }

        /// <summary>
        /// Copies the first five values into the existing array, which keeps references from
        /// ToArray valid; a shorter input throws IndexOutOfRangeException.
        /// </summary>
        public void ArrayTo(double[] Motor_Array)
        {
            this.Motor_Array[0] = Motor_Array[0];
            this.Motor_Array[1] = Motor_Array[1];
            this.Motor_Array[2] = Motor_Array[2];
            this.Motor_Array[3] = Motor_Array[3];
            this.Motor_Array[4] = Motor_Array[4];
        }

        /// <summary>
        /// Five unless the public field is reassigned.
        /// </summary>
        public int GetLength
        {
            get { return Motor_Array.Length; }
        }
    }
}
