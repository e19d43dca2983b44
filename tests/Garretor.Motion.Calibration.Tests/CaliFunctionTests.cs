/*
 * Tests for CaliFunction's static calls, each of which returns 1 when it accepts its input and 0
 * when it refuses it, with results read back through caller-supplied arrays, PositionArray objects
 * or files written to temporary paths. The first argument of most calls picks a station, and its
 * settings (limits, offsets, locks, stored samples) carry over to later calls on the same station,
 * so each test that relies on them uses its own number from 1 to 7. Camera samples carry no
 * station, so the entry-point test and the two camera-sample tests share that data.
 */
using System;
using System.IO;
using Xunit;

namespace Garretor.Motion.Calibrations
{
    // The stand-in keeps its state for the whole process: the tests of one class run one after another,
    // and each test that keeps station state has a station of its own.
    public class CaliFunctionTests
    {
        /// <summary>
        /// Fills the fields in X, Y, Z, A, C order, the same order ToArray gives back in the
        /// assertions below.
        /// </summary>
        private static PositionArray Pose(double x, double y, double z, double a, double c)
        {
            return new PositionArray { X = x, Y = y, Z = z, A = a, C = c };
        }

        [Fact]
        public void MainPrintsTheResultOfItsCameraSample()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The output is restored in finally so that a throwing entry point does not leave
            // later tests writing into this StringWriter.
            Console.SetOut(output);
            try
            {
                // The entry point takes a string[] of arguments, so an empty array is wrapped as
                // the single invoke argument.
                typeof(CaliFunction).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("1", output.ToString().Trim());
        }

        [Fact]
        public void CameraSampleSetsThePictureSize()
        {
            byte[] pixel = { 0, 1, 1, 2 };
            // A width of 0 is refused; the 10 by 20 sample that follows is accepted.
            Assert.Equal(0, CaliFunction.GetCameraCaliDataDot(Pose(1, 2, 3, 4, 5), pixel, 0, 20));
            Assert.Equal(1, CaliFunction.GetCameraCaliDataDot(Pose(1, 2, 3, 4, 5), pixel, 10, 20));
            Assert.Equal(1, CaliFunction.CameraDataIsOk(pixel, 10, 20));
            // Swapping width and height fails the check, so the stored size is matched as width
            // then height and not just by area.
            Assert.Equal(0, CaliFunction.CameraDataIsOk(pixel, 20, 10));
        }

        [Fact]
        public void ReadCameraDataWritesTheSamples()
        {
            string file = Path.GetTempFileName();
            Assert.Equal(1, CaliFunction.GetCameraCaliDataDot(Pose(7, 8, 9, 10, 11), new byte[1], 30, 40));
            Assert.Equal(1, CaliFunction.ReadCameraData(file));
            // The line lists X Y Z, then C before A (11 then 10), then the width and height of the
            // sample.
            Assert.Contains("7 8 9 11 10 30 40", File.ReadAllLines(file));
        }

        [Fact]
        public void RunCameraCalibrationMeasuresTheMarkFromTheCentre()
        {
            string file = Path.GetTempFileName();
            byte[] picture = new byte[25];
            Array.Fill(picture, (byte)255);
            // A 5 by 5 white picture with one black pixel at row 2, column 4, that is index 2*5+4
            // = 14.
            picture[2 * 5 + 4] = 0;
            using (var stream = File.Create(file))
            {
                // Binary greymap header: type P5, width and height 5, maximum grey level 255,
                // followed by 25 raw bytes.
                stream.Write(System.Text.Encoding.ASCII.GetBytes("P5\n5 5\n255\n"));
                stream.Write(picture);
            }
            double[] error = new double[1];
            Assert.Equal(1, CaliFunction.RunCameraCalibration(file, error));
            // The centre is at column 2 and the mark at column 4 of the same row, so the expected
            // error is 2 pixels.
            Assert.Equal(2, error[0], 9);
            Assert.Equal(0, CaliFunction.RunCameraCalibration(file + ".missing", error));
        }

        [Fact]
        public void AxisLimitForCallersAxis4BindsA()
        {
            double[] minMax = new double[2];
            Assert.Equal(1, CaliFunction.Set_Axis_LimitDot(1, 4, 30, -30));
            Assert.Equal(0, CaliFunction.Set_Axis_LimitDot(1, 6, 30, -30));
            Assert.Equal(1, CaliFunction.Get_Axis_LimitDot(1, 4, minMax));
            // The limits were passed as 30 then -30 but come back as lower then upper.
            Assert.Equal(new double[] { -30, 30 }, minMax);
            Assert.Equal(0, CaliFunction.Get_Axis_LimitDot(1, 5, minMax));
            var axis5 = new PositionArray();
            // An A angle of 45 is outside the ±30 limit on axis 4, so the conversion is refused,
            // while C = 45 in the next call is not held to that limit.
            Assert.Equal(0, CaliFunction.PosAngToAxis5Dot(1, new double[] { 0, 0, 0, 45, 0 }, axis5));
            Assert.Equal(1, CaliFunction.PosAngToAxis5Dot(1, new double[] { 0, 0, 0, 10, 45 }, axis5));
            Assert.Equal(10, axis5.A);
            Assert.Equal(45, axis5.C);
        }

        [Fact]
        public void PosAngToAxis5AndBackWithOffsets()
        {
            Assert.Equal(1, CaliFunction.Workpiece_Offset(2, 3, new double[] { 1, 2, 3 }));
            Assert.Equal(1, CaliFunction.Tool_PhyAxis_Offset(2, 3, new double[] { 10, 20, 30 }));
            // This refused call leaves station 2's offsets in place, since the conversion below
            // still gives the expected values.
            Assert.Equal(0, CaliFunction.Tool_PhyAxis_Offset(2, 2, new double[] { 0, 0 }));
            var axis5 = new PositionArray();
            Assert.Equal(1, CaliFunction.PosAngToAxis5Dot(2, new double[] { 100, 200, 300, 90, 0 }, axis5));
            // Each expected coordinate differs from the input by (-9, -18, -27), and the angles
            // 90, 0 come out as A = 0, C = 90.
            Assert.Equal(new double[] { 91, 182, 273, 0, 90 }, axis5.ToArray());
            double[] posdir = new double[6];
            Assert.Equal(1, CaliFunction.Axis5ToPosDirDot(2, axis5, posdir));
            double[] expected = { 100, 200, 300, 0, -1, 0 };
            for (int i = 0; i < 6; i++)
                Assert.Equal(expected[i], posdir[i], 9);
            // The output must have six slots: three for the position and three for the direction.
            Assert.Equal(0, CaliFunction.Axis5ToPosDirDot(2, axis5, new double[5]));
        }

        [Fact]
        public void LockedAnglesReplaceTheGivenOnes()
        {
            var axis5 = new PositionArray();
            Assert.Equal(1, CaliFunction.Lock_RotAxis_A(3, 30));
            Assert.Equal(1, CaliFunction.PosAngToAxis5Dot(3, new double[] { 0, 0, 0, 60, 45 }, axis5));
            // Only A is locked, so A takes the locked 30 and C keeps the 45 it was given.
            Assert.Equal((30.0, 45.0), (axis5.A, axis5.C));
            Assert.Equal(1, CaliFunction.Lock_RotAxis_AC(3, 10, 20));
            Assert.Equal(1, CaliFunction.PosAngToAxis5Dot(3, new double[] { 0, 0, 0, 60, 45 }, axis5));
            Assert.Equal((10.0, 20.0), (axis5.A, axis5.C));
        }

        [Fact]
        public void PhotoPositionsAreUnpackedAndRounded()
        {
            // Every slot is first set to -1, so the assertions can tell which slots the call
            // overwrote.
            var photos = new PositionArray[300];
            for (int i = 0; i < 300; i++)
                photos[i] = Pose(-1, -1, -1, -1, -1);
            double[] a = { 0, 1 }, c = { 0, 90 };
            Assert.Equal(1, CaliFunction.Generate_PhotoPositonDot(4, 5, Pose(100, 50, 10, 0, 0), 30, a, c, 1500, photos));
            // The last value is compared as (float)0.333 because the call rounds it at single
            // precision.
            Assert.Equal(new double[] { 95, 50, 10, 30, (float)0.333 }, photos[1].ToArray());
            Assert.Equal(new double[] { 115, 50, 10, 90, 1 }, photos[3].ToArray());
            // Slots past the requested count are cleared to zero and not left at -1.
            Assert.Equal(new double[5], photos[299].ToArray());
            Assert.Equal(0, CaliFunction.Generate_PhotoPositonDot(0, 5, Pose(100, 50, 10, 0, 0), 30, a, c, 1500, photos));
            var few = new PositionArray[2];
            // Four positions do not fit into two slots, so the call is refused; with a count of 2
            // it succeeds, and its second position matches the fourth one from the larger run.
            Assert.Equal(0, CaliFunction.Generate_PhotoPositonDot(4, 5, Pose(100, 50, 10, 0, 0), 30, a, c, 1500, few));
            Assert.Equal(1, CaliFunction.Generate_PhotoPositonDot(2, 5, Pose(100, 50, 10, 0, 0), 30, a, c, 1500, few));
            Assert.Equal(new double[] { 115, 50, 10, 90, 1 }, few[1].ToArray());
        }

        [Fact]
        public void StraightPathHasAPointEveryDs()
        {
            double[] keys = { 0, 0, 0, 10, 0, 0, 10, 5, 0 };
            double[] path = new double[15];
            int[] count = new int[1];
            Assert.Equal(1, CaliFunction.Single_Curve_Path_Generation(0, 3, keys, 4, 15, path, count));
            Assert.Equal(5, count[0]);
            // Points lie every 4 units along the polyline, at distances 0, 4 and 8 on the first
            // leg, then at 12 (2 units up the second leg), and then the end point (10, 5, 0) is
            // added. That gives five points of three values each.
            Assert.Equal(new double[] { 0, 0, 0, 4, 0, 0, 8, 0, 0, 10, 2, 0, 10, 5, 0 }, path);
            Assert.Equal(0, CaliFunction.Single_Curve_Path_Generation(1, 3, keys, 4, 15, path, count));
            // The path needs 15 values, so a capacity of 12 is refused.
            Assert.Equal(0, CaliFunction.Single_Curve_Path_Generation(0, 3, keys, 4, 12, path, count));
        }

        [Fact]
        public void CircleRisesAfterItsBeginAngle()
        {
            double[] axes = new double[5 * 91];
            int[] count = new int[1];
            // One point per degree over a quarter circle of radius 10 gives 91 points of five
            // values each, 455 in all.
            Assert.Equal(1, CaliFunction.Test_fun(4, new double[] { 0, 0, 0 }, 0, 10, 90, 45, 9, axes.Length, axes, count));
            Assert.Equal(91, count[0]);
            Assert.Equal(new double[] { 10, 0, 0, 0, 0 }, axes[0..5]);
            // At point 45 the height is still 0; it reaches 9 at point 90, the end of the quarter
            // circle, where y is 10 and the fourth value is 90.
            Assert.Equal(0, axes[5 * 45 + 2]);
            Assert.Equal(10, axes[5 * 90 + 1], 9);
            Assert.Equal((9.0, 90.0), (axes[5 * 90 + 2], axes[5 * 90 + 3]));
            // A capacity of 450 is five short of the 455 values needed, so the call is refused.
            Assert.Equal(0, CaliFunction.Test_fun(4, new double[] { 0, 0, 0 }, 0, 10, 90, 45, 9, 450, axes, count));
        }

        [Fact]
        public void RobotCalibrationTakesHeightAndWidthInTheirPlaces()
        {
            string file = Path.GetTempFileName();
            double[] mean = new double[5], max = new double[5];
            Assert.Equal(1, CaliFunction.GetRobotCaliDataDot(Pose(0, 0, 0, 0, 0), new byte[1], 1292, 964));
            Assert.Equal(1, CaliFunction.GetRobotCaliDataDot(Pose(2, 0, 0, 0, 0), new byte[1], 1292, 964));
            Assert.Equal(1, CaliFunction.RobotCaliFun(5, file, mean, max));
            // With samples at X = 0 and X = 2, both outputs come out as 1 on X and 0 on the other
            // four values.
            Assert.Equal(new double[] { 1, 0, 0, 0, 0 }, mean);
            Assert.Equal(new double[] { 1, 0, 0, 0, 0 }, max);
            // The second sample's line puts 964 before 1292, the opposite of the order in which
            // they were passed.
            Assert.Equal("2 0 0 0 0 964 1292", File.ReadAllLines(file)[1]);
        }

        [Fact]
        public void CaliDataFileHoldsAltimeterAndAxisPoints()
        {
            string file = Path.GetTempFileName();
            PositionArray[] points = { Pose(1, 2, 3, 4, 5) };
            Assert.Equal(1, CaliFunction.Save_AltimeterDataDot(6, 1, points));
            Assert.Equal(1, CaliFunction.Reset_Lcoef17_NpiontsDot(6, 2, 1, points));
            // A second argument of 6 is refused here, where 2 is accepted.
            Assert.Equal(0, CaliFunction.Reset_Lcoef17_NpiontsDot(6, 6, 1, points));
            Assert.Equal(1, CaliFunction.Set_Ref_CsysDot(6, points[0], points[0], points[0], new double[2]));
            Assert.Equal(1, CaliFunction.ReadStructData(6, file, 13));
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(13, lines.Length);
            Assert.Equal("1 2 3 5 4", lines[4]);
            Assert.Equal(lines[4], lines[7]);
            Assert.Equal(lines[4], lines[9]);
            Assert.Equal(1, CaliFunction.ReadStructData(6, file, 2));
            // A count of 2 replaces the earlier 13-line file instead of adding to it.
            Assert.Equal(2, File.ReadAllLines(file).Length);
        }

        [Fact]
        public void RefCsysGivesZErrors()
        {
            double[] errZ = new double[2];
            Assert.Equal(1, CaliFunction.Set_Ref_CsysDot(7, Pose(0, 0, 10, 0, 0), Pose(0, 0, 15, 0, 0), Pose(0, 0, 7, 0, 0), errZ));
            // Each error is a later point's Z minus the first point's Z: 15 - 10 = 5 and 7 - 10 =
            // -3.
            Assert.Equal(new double[] { 5, -3 }, errZ);
        }
    }
}
