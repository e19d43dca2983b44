/*
 * Stand-in for the vendor's native library calibration.dll, which can't be had here.
 * It is not the vendor's calibration: it keeps what it is given per station (0 to 7) in
 * memory and does the plain geometry the calls of CaliFunction name. Every call returns
 * 1 on success and 0 on failure, leaving its outputs untouched on failure. A pose is
 * X, Y, Z, C, A (PositionArray's order); axis ids 1 to 5 count in that order.
 * Lengths in mm, angles in degrees. Pixel buffers are never read.
 * Built by src/Garretor.Motion.Calibration.csproj as calibration.dll.so on non-Windows.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DEG (M_PI / 180.0)

typedef struct { double pose[5]; int height, width; } Sample;
typedef struct { Sample *items; int count; } Samples;

typedef struct {
    double limit[5][2]; int has_limit[5];
    double workpiece[3], tool[3];
    int lock_A, lock_C; double th_A, th_C;
    double ref[3][5];            /* camera, tool, altimeter */
    double *altimeter; int altimeter_num;
    double *points[5]; int points_num[5];
} Station;

static Station stations[8];
static Samples camera_samples, robot_samples;
static int picture_height, picture_width;

static Station *station(int id) { return id >= 0 && id < 8 ? &stations[id] : NULL; }

static int add_sample(Samples *s, const double *pose, const unsigned char *pixel, int height, int width)
{
    Sample *items;
    if (!pixel || height < 1 || width < 1) return 0;
    items = realloc(s->items, (s->count + 1) * sizeof(Sample));
    if (!items) return 0;
    s->items = items;
    memcpy(items[s->count].pose, pose, 5 * sizeof(double));
    items[s->count].height = height;
    items[s->count].width = width;
    s->count++;
    return 1;
}

static void write_samples(FILE *f, const Samples *s)
{
    for (int i = 0; i < s->count; i++) {
        const double *p = s->items[i].pose;
        fprintf(f, "%g %g %g %g %g %d %d\n", p[0], p[1], p[2], p[3], p[4], s->items[i].height, s->items[i].width);
    }
}

static void write_array(FILE *f, const double *a, int n)
{
    for (int i = 0; i < n; i++) fprintf(f, i ? " %g" : "%g", a[i]);
    fputc('\n', f);
}

/* Replaces *dst with a copy of n doubles. */
static int keep(double **dst, const double *src, int n)
{
    double *copy = malloc(n * sizeof(double));
    if (!copy) return 0;
    memcpy(copy, src, n * sizeof(double));
    free(*dst);
    *dst = copy;
    return 1;
}

int GetCameraCaliData(const double *Cali_poztion, const unsigned char *Pixel, int height, int width)
{
    if (!add_sample(&camera_samples, Cali_poztion, Pixel, height, width)) return 0;
    picture_height = height;
    picture_width = width;
    return 1;
}

int CameraDataIsOk(const unsigned char *Pixel, int height, int width)
{
    return picture_height > 0 && height == picture_height && width == picture_width;
}

int ReadCameraData(const char *filename)
{
    FILE *f;
    if (camera_samples.count == 0 || !(f = fopen(filename, "w"))) return 0;
    write_samples(f, &camera_samples);
    return fclose(f) == 0;
}

int RunCameraCalibration(const char *filename, double *Pixelerror)
{
    int width, height, maxval, ok = 0;
    double sx = 0, sy = 0, n = 0;
    unsigned char *pixels = NULL;
    FILE *f = fopen(filename, "rb");
    if (!f) return 0;
    if (fscanf(f, "P5 %d %d %d", &width, &height, &maxval) == 3 && width > 0 && height > 0
        && maxval > 0 && maxval < 256 && fgetc(f) != EOF
        && (pixels = malloc((size_t)width * height)) != NULL
        && fread(pixels, 1, (size_t)width * height, f) == (size_t)width * height) {
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                if (pixels[(size_t)y * width + x] < 128) { sx += x; sy += y; n++; }
        if (n > 0) {
            Pixelerror[0] = hypot(sx / n - (width - 1) / 2.0, sy / n - (height - 1) / 2.0);
            ok = 1;
        }
    }
    free(pixels);
    fclose(f);
    return ok;
}

int GetRobotCaliData(const double *xyzac_poztion, const unsigned char *bytes, int height, int width)
{
    return add_sample(&robot_samples, xyzac_poztion, bytes, height, width);
}

int RobotCaliFun(int Station_ID, const char *FiePath, double *mean_error_arr, double *max_error_arr)
{
    double mean[5], max[5];
    int n = robot_samples.count;
    FILE *f;
    if (!station(Station_ID) || n == 0) return 0;
    for (int a = 0; a < 5; a++) {
        double average = 0;
        for (int i = 0; i < n; i++) average += robot_samples.items[i].pose[a] / n;
        mean[a] = max[a] = 0;
        for (int i = 0; i < n; i++) {
            double d = fabs(robot_samples.items[i].pose[a] - average);
            mean[a] += d / n;
            if (d > max[a]) max[a] = d;
        }
    }
    if (!(f = fopen(FiePath, "w"))) return 0;
    write_samples(f, &robot_samples);
    write_array(f, mean, 5);
    write_array(f, max, 5);
    if (fclose(f) != 0) return 0;
    memcpy(mean_error_arr, mean, sizeof mean);
    memcpy(max_error_arr, max, sizeof max);
    return 1;
}

int Save_AltimeterData(int Station_ID, int Num_point, int sizeof_AltimeterData, const double *AltimeterData)
{
    Station *s = station(Station_ID);
    if (!s || Num_point < 1 || sizeof_AltimeterData != 5 * Num_point) return 0;
    if (!keep(&s->altimeter, AltimeterData, sizeof_AltimeterData)) return 0;
    s->altimeter_num = Num_point;
    return 1;
}

int Reset_Lcoef17_Npionts(int Station_ID, int num_axis, int num_point, const double *axis5_5xN)
{
    Station *s = station(Station_ID);
    if (!s || num_axis < 1 || num_axis > 5 || num_point < 1) return 0;
    if (!keep(&s->points[num_axis - 1], axis5_5xN, 5 * num_point)) return 0;
    s->points_num[num_axis - 1] = num_point;
    return 1;
}

int Set_Ref_Csys(int Station_ID, int sizeof_Axis, const double *Axis_camera, const double *Axis_Tool, const double *Axis_Altimeter, double *err_z)
{
    Station *s = station(Station_ID);
    if (!s || sizeof_Axis != 5) return 0;
    memcpy(s->ref[0], Axis_camera, sizeof s->ref[0]);
    memcpy(s->ref[1], Axis_Tool, sizeof s->ref[1]);
    memcpy(s->ref[2], Axis_Altimeter, sizeof s->ref[2]);
    err_z[0] = Axis_Tool[2] - Axis_camera[2];
    err_z[1] = Axis_Altimeter[2] - Axis_camera[2];
    return 1;
}

int ReadStructData(int Station_ID, const char *filename, int ArrayNum)
{
    Station *s = station(Station_ID);
    double locked[2];
    FILE *f;
    if (!s || ArrayNum < 1 || !(f = fopen(filename, "w"))) return 0;
    locked[0] = s->th_A;
    locked[1] = s->th_C;
    const double *lines[13] = { s->limit[0], s->workpiece, s->tool, locked, s->ref[0], s->ref[1], s->ref[2], s->altimeter,
                                s->points[0], s->points[1], s->points[2], s->points[3], s->points[4] };
    int sizes[13] = { 10, 3, 3, 2, 5, 5, 5, 5 * s->altimeter_num, 5 * s->points_num[0], 5 * s->points_num[1],
                      5 * s->points_num[2], 5 * s->points_num[3], 5 * s->points_num[4] };
    for (int i = 0; i < 13 && i < ArrayNum; i++) write_array(f, lines[i], sizes[i]);
    return fclose(f) == 0;
}

int Set_Axis_Limit(int Station_ID, int axis_ID, double max_pos, double min_pos)
{
    Station *s = station(Station_ID);
    if (!s || axis_ID < 1 || axis_ID > 5 || min_pos > max_pos) return 0;
    s->limit[axis_ID - 1][0] = min_pos;
    s->limit[axis_ID - 1][1] = max_pos;
    s->has_limit[axis_ID - 1] = 1;
    return 1;
}

int Get_Axis_Limit(int Station_ID, int axis_ID, double *min_and_max_pos)
{
    Station *s = station(Station_ID);
    if (!s || axis_ID < 1 || axis_ID > 5 || !s->has_limit[axis_ID - 1]) return 0;
    min_and_max_pos[0] = s->limit[axis_ID - 1][0];
    min_and_max_pos[1] = s->limit[axis_ID - 1][1];
    return 1;
}

static int set_offset(int Station_ID, int size, const double *xyz, int tool)
{
    Station *s = station(Station_ID);
    if (!s || size != 3) return 0;
    memcpy(tool ? s->tool : s->workpiece, xyz, 3 * sizeof(double));
    return 1;
}

int Workpiece_Offset(int Station_ID, int sizeof_xyz_offset, const double *xyz_offset)
{
    return set_offset(Station_ID, sizeof_xyz_offset, xyz_offset, 0);
}

int Tool_PhyAxis_Offset(int Station_ID, int sizeof_xyz_offset, const double *xyz_offset)
{
    return set_offset(Station_ID, sizeof_xyz_offset, xyz_offset, 1);
}

int Lock_RotAxis_A(int Station_ID, double th_A)
{
    Station *s = station(Station_ID);
    if (!s) return 0;
    s->lock_A = 1;
    s->lock_C = 0;
    s->th_A = th_A;
    return 1;
}

int Lock_RotAxis_AC(int Station_ID, double th_A, double th_C)
{
    Station *s = station(Station_ID);
    if (!s) return 0;
    s->lock_A = s->lock_C = 1;
    s->th_A = th_A;
    s->th_C = th_C;
    return 1;
}

int Axis5ToPosDir(int Station_ID, int sizeof_axis5, const double *axis5, int sizeof_posdir, double *posdir)
{
    Station *s = station(Station_ID);
    double A, C;
    if (!s || sizeof_axis5 != 5 || sizeof_posdir < 6) return 0;
    A = axis5[4] * DEG;
    C = axis5[3] * DEG;
    for (int i = 0; i < 3; i++) posdir[i] = axis5[i] + s->tool[i] - s->workpiece[i];
    posdir[3] = sin(A) * sin(C);
    posdir[4] = -sin(A) * cos(C);
    posdir[5] = cos(A);
    return 1;
}

/* x, y, z, A, C to the axes X, Y, Z, C, A under the station's locks, offsets and limits. */
static int to_axis5(Station *s, double x, double y, double z, double A, double C, double *axis5)
{
    double out[5] = { x - s->tool[0] + s->workpiece[0], y - s->tool[1] + s->workpiece[1], z - s->tool[2] + s->workpiece[2],
                      s->lock_C ? s->th_C : C, s->lock_A ? s->th_A : A };
    for (int a = 0; a < 5; a++)
        if (s->has_limit[a] && (out[a] < s->limit[a][0] || out[a] > s->limit[a][1])) return 0;
    memcpy(axis5, out, sizeof out);
    return 1;
}

int PosAngToAxis5(int Station_ID, int sizeof_pos_ang, const double *pos_ang, int sizeof_axis5, double *axis5)
{
    Station *s = station(Station_ID);
    if (!s || sizeof_pos_ang < 5 || sizeof_axis5 != 5) return 0;
    return to_axis5(s, pos_ang[0], pos_ang[1], pos_ang[2], pos_ang[3], pos_ang[4], axis5);
}

int Generate_PhotoPositon(int num_point, int sizeof_ref_axis5, const double *ref_axis5, double Target_width,
                          const double *A_axis, const double *C_axis, int sizeof_X, double *X)
{
    if (sizeof_ref_axis5 != 5 || num_point < 1 || 5 * num_point > sizeof_X) return 0;
    for (int i = 0; i < num_point; i++) {
        double t = num_point == 1 ? 0 : (double)i / (num_point - 1);
        double *p = X + 5 * i;
        p[0] = num_point == 1 ? ref_axis5[0] : ref_axis5[0] - Target_width / 2 + Target_width * t;
        p[1] = ref_axis5[1];
        p[2] = ref_axis5[2];
        p[3] = C_axis[0] + (C_axis[1] - C_axis[0]) * t;
        p[4] = A_axis[0] + (A_axis[1] - A_axis[0]) * t;
    }
    return 1;
}

static double segment(const double *keys, int j)
{
    const double *p = keys + 3 * j;
    return sqrt((p[3] - p[0]) * (p[3] - p[0]) + (p[4] - p[1]) * (p[4] - p[1]) + (p[5] - p[2]) * (p[5] - p[2]));
}

int Single_Curve_Path_Generation(int curve_type, int key_points_num, const double *key_points_array, double ds,
                                 int sizeof_curve_path_array, double *curve_path_array, int *curve_path_point_num)
{
    double length = 0, start = 0, count;
    int steps, j = 0;
    if (curve_type != 0 || key_points_num < 2 || !(ds > 0)) return 0;
    for (int i = 0; i + 1 < key_points_num; i++) length += segment(key_points_array, i);
    /* points at 0, ds, 2ds, ... short of the end, then the last key point */
    count = (length > 1e-9 ? ceil((length - 1e-9) / ds) : 0) + 1;
    if (3 * count > sizeof_curve_path_array) return 0;
    steps = (int)count - 1;
    for (int k = 0; k < steps; k++) {
        double s = k * ds, length_j = segment(key_points_array, j), t;
        while (j < key_points_num - 2 && s >= start + length_j) {
            start += length_j;
            length_j = segment(key_points_array, ++j);
        }
        t = length_j > 0 ? (s - start) / length_j : 0;
        for (int c = 0; c < 3; c++) {
            const double *p = key_points_array + 3 * j + c;
            curve_path_array[3 * k + c] = p[0] + (p[3] - p[0]) * t;
        }
    }
    memcpy(curve_path_array + 3 * steps, key_points_array + 3 * (key_points_num - 1), 3 * sizeof(double));
    curve_path_point_num[0] = steps + 1;
    return 1;
}

int Test_fun(int Station_ID, const double *Central_p, double Dir_angle, double R_circle, double End_angle,
             double BeginTh_raise, double H_raise, int sizeof_Axis_arr, double *Axis_arr, int *effect_num_arr)
{
    Station *s = station(Station_ID);
    double *axes;
    int n;
    if (!s || !(R_circle > 0) || End_angle < Dir_angle || floor(End_angle - Dir_angle) + 1 > sizeof_Axis_arr / 5.0) return 0;
    n = (int)floor(End_angle - Dir_angle) + 1;
    if (!(axes = malloc(5 * n * sizeof(double)))) return 0;
    for (int k = 0; k < n; k++) {
        double angle = Dir_angle + k, z = Central_p[2];
        if (angle > BeginTh_raise) z += H_raise * (angle - BeginTh_raise) / (End_angle - BeginTh_raise);
        if (!to_axis5(s, Central_p[0] + R_circle * cos(angle * DEG), Central_p[1] + R_circle * sin(angle * DEG), z,
                      0, angle, axes + 5 * k)) {
            free(axes);
            return 0;
        }
    }
    memcpy(Axis_arr, axes, 5 * n * sizeof(double));
    effect_num_arr[0] = n;
    free(axes);
    return 1;
}
