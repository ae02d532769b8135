/* TOFLib: 2D position of a tag from the times of flight to three anchors.
 * Exports and prototypes as declared by the delegates in ../src/TOFLibDotNet.cs (cdecl, undecorated). */
#include <math.h>
#include <stdint.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALLCONV __cdecl
#else
#define EXPORT __attribute__((visibility("default")))
#define CALLCONV
#endif

/* Layout as TOFLibDotNet.t2DPosition: two 64-bit integers, positions in cm. */
typedef struct
{
	int64_t slwX;
	int64_t slwY;
} t2DPosition;

/* Time of flight in ps; distance in cm = tof x 0.0299792458 (speed of light in cm/ps). */
#define CM_PER_PS 0.0299792458

static int RoundToPosition(double v, int64_t *pslwOut)
{
	if (!isfinite(v) || fabs(v) > 9.0e18)
	{
		return 0;
	}
	*pslwOut = llround(v);
	return 1;
}

EXPORT uint32_t CALLCONV GetLibraryVersion(uint16_t *puwHVer, uint16_t *puwLVer, uint16_t *puwSubVer, uint32_t *pudwBuild)
{
	*puwHVer = 1;
	*puwLVer = 0;
	*puwSubVer = 0;
	*pudwBuild = 1;
	return 0;
}

/* Trilateration: the circle of anchor 0 subtracted from those of anchors 1 and 2 gives two
 * linear equations in x and y. Coincident or collinear anchors leave them singular: the
 * return is then UINT32_MAX and the tag's x and y are INT64_MIN.
 * The return value is the diameter in cm of the error circle, 2 x the RMS of the range
 * residuals at the returned tag (a diameter, as the anchors' CircleRadius). */
EXPORT uint32_t CALLCONV TOF_2DPosition(const t2DPosition *pst2DPositionAnchor0, uint32_t udwTimeOfFlightAnchor0,
                                        const t2DPosition *pst2DPositionAnchor1, uint32_t udwTimeOfFlightAnchor1,
                                        const t2DPosition *pst2DPositionAnchor2, uint32_t udwTimeOfFlightAnchor2,
                                        t2DPosition *pst2DPositionTag)
{
	const double x0 = (double)pst2DPositionAnchor0->slwX, y0 = (double)pst2DPositionAnchor0->slwY;
	const double ax = (double)pst2DPositionAnchor1->slwX - x0, ay = (double)pst2DPositionAnchor1->slwY - y0;
	const double bx = (double)pst2DPositionAnchor2->slwX - x0, by = (double)pst2DPositionAnchor2->slwY - y0;
	const double d0 = udwTimeOfFlightAnchor0 * CM_PER_PS;
	const double d1 = udwTimeOfFlightAnchor1 * CM_PER_PS;
	const double d2 = udwTimeOfFlightAnchor2 * CM_PER_PS;
	const double det = 2.0 * (ax * by - ay * bx);
	double x, y, e0, e1, e2, r;
	int64_t slwX, slwY;

	if (fabs(det) <= 1e-9 * (ax * ax + ay * ay + bx * bx + by * by))
	{
		goto fail;
	}
	/* Relative to anchor 0: 2(a.p) = |a|^2 + d0^2 - d1^2, 2(b.p) = |b|^2 + d0^2 - d2^2. */
	{
		const double ca = ax * ax + ay * ay + d0 * d0 - d1 * d1;
		const double cb = bx * bx + by * by + d0 * d0 - d2 * d2;
		x = x0 + (ca * by - cb * ay) / det;
		y = y0 + (ax * cb - bx * ca) / det;
	}
	if (!RoundToPosition(x, &slwX) || !RoundToPosition(y, &slwY))
	{
		goto fail;
	}
	x = (double)slwX;
	y = (double)slwY;
	e0 = hypot(x - x0, y - y0) - d0;
	e1 = hypot(x - x0 - ax, y - y0 - ay) - d1;
	e2 = hypot(x - x0 - bx, y - y0 - by) - d2;
	r = 2.0 * sqrt((e0 * e0 + e1 * e1 + e2 * e2) / 3.0);
	pst2DPositionTag->slwX = slwX;
	pst2DPositionTag->slwY = slwY;
	return r < (double)(UINT32_MAX - 1) ? (uint32_t)(r + 0.5) : UINT32_MAX - 1;

fail:
	pst2DPositionTag->slwX = INT64_MIN;
	pst2DPositionTag->slwY = INT64_MIN;
	return UINT32_MAX;
}
