/* AOALib: angle of arrival from the phase difference at an anchor's two receivers, and 2D position
 * of a tag from the bearing lines of three anchors or from one anchor's bearing and time of flight.
 * Exports and prototypes as declared by the delegates in ../src/AOALibDotNet.cs (cdecl, undecorated). */
#include <math.h>
#include <stdint.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALLCONV __cdecl
#else
#define EXPORT __attribute__((visibility("default")))
#define CALLCONV
#endif

/* Layout as AOALibDotNet.t2DPosition: two 64-bit integers, positions in cm. */
typedef struct
{
	int64_t slwX;
	int64_t slwY;
} t2DPosition;

/* Layout as AOALibDotNet.tReceiverInfo: 2 + 1 bytes and one pad byte. */
typedef struct
{
	int16_t swQIRatio;
	int8_t sbCarrierPhase;
} tReceiverInfo;

/* Time of flight in ps; distance in cm = tof x 0.0299792458 (speed of light in cm/ps). */
#define CM_PER_PS 0.0299792458
#define DEG_TO_RAD (3.14159265358979323846 / 180.0)
/* Angles are integer degrees; -360 marks an invalid angle. */
#define AOA_INVALID (-360)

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

/* PDoA in degrees, -180..180: phase A minus phase B, each carrier phase in 1/256 of a turn (the
 * sbyte's whole range is one turn). The QI ratio and the antenna type are not used: no caller
 * shows what they would change. */
EXPORT int16_t CALLCONV AOA_PhaseDifferenceOfArrival(const tReceiverInfo *pstRxInfoReceiverA, const tReceiverInfo *pstRxInfoReceiverB, uint8_t ubAntennaType)
{
	const int diff = (((pstRxInfoReceiverA->sbCarrierPhase - pstRxInfoReceiverB->sbCarrierPhase) + 128) & 255) - 128;
	(void)ubAntennaType;
	return (int16_t)lround(diff * 360.0 / 256.0);
}

/* AoA in degrees = asin(PDoA / (360 x d/lambda)); uwWaveNormDistanceAB is the receivers' spacing d
 * in thousandths of a wavelength. Positive when phase A leads, i.e. clockwise from the boresight,
 * since the callers take the bearing as orientation - AoA. A PDoA that the spacing cannot give, or
 * no spacing, is invalid: -360. */
EXPORT int16_t CALLCONV AOA_AngleOfArrival(int16_t swPDoA, uint16_t uwWaveNormDistanceAB)
{
	double s;

	if (uwWaveNormDistanceAB == 0)
	{
		return AOA_INVALID;
	}
	s = swPDoA / (0.360 * uwWaveNormDistanceAB);
	if (fabs(s) > 1.0)
	{
		return AOA_INVALID;
	}
	return (int16_t)lround(asin(s) / DEG_TO_RAD);
}

/* Least-squares intersection of the three bearing lines, anchor i's line having the direction
 * orientation - AoA (degrees, x = cos, y = sin). Lines that are all parallel give UINT32_MAX and the
 * tag's x and y INT64_MIN. The return value is the diameter in cm of the error circle, 2 x the RMS
 * distance of the returned tag from the three lines (a diameter, as the anchors' CircleRadius). */
EXPORT uint32_t CALLCONV AOA_2DPosition(const t2DPosition *pst2DPositionAnchor0, int16_t swOrientationAnchor0, int16_t swAoAAnchor0,
                                        const t2DPosition *pst2DPositionAnchor1, int16_t swOrientationAnchor1, int16_t swAoAAnchor1,
                                        const t2DPosition *pst2DPositionAnchor2, int16_t swOrientationAnchor2, int16_t swAoAAnchor2,
                                        t2DPosition *pst2DPositionTag)
{
	const t2DPosition *rgpAnchor[3] = { pst2DPositionAnchor0, pst2DPositionAnchor1, pst2DPositionAnchor2 };
	const int rgBearing[3] = { swOrientationAnchor0 - swAoAAnchor0, swOrientationAnchor1 - swAoAAnchor1, swOrientationAnchor2 - swAoAAnchor2 };
	const double x0 = (double)pst2DPositionAnchor0->slwX, y0 = (double)pst2DPositionAnchor0->slwY;
	double nx[3], ny[3], px[3], py[3];
	double m11 = 0.0, m12 = 0.0, m22 = 0.0, b1 = 0.0, b2 = 0.0, det, sum = 0.0, r;
	int64_t slwX, slwY;
	int i;

	/* Each line: n.(P - A) = 0 with the unit normal n; relative to anchor 0. */
	for (i = 0; i < 3; i++)
	{
		nx[i] = -sin(rgBearing[i] * DEG_TO_RAD);
		ny[i] = cos(rgBearing[i] * DEG_TO_RAD);
		px[i] = (double)rgpAnchor[i]->slwX - x0;
		py[i] = (double)rgpAnchor[i]->slwY - y0;
		m11 += nx[i] * nx[i];
		m12 += nx[i] * ny[i];
		m22 += ny[i] * ny[i];
		b1 += nx[i] * (nx[i] * px[i] + ny[i] * py[i]);
		b2 += ny[i] * (nx[i] * px[i] + ny[i] * py[i]);
	}
	det = m11 * m22 - m12 * m12;
	if (det <= 1e-9 ||
	    !RoundToPosition(x0 + (m22 * b1 - m12 * b2) / det, &slwX) || !RoundToPosition(y0 + (m11 * b2 - m12 * b1) / det, &slwY))
	{
		pst2DPositionTag->slwX = INT64_MIN;
		pst2DPositionTag->slwY = INT64_MIN;
		return UINT32_MAX;
	}
	for (i = 0; i < 3; i++)
	{
		const double e = nx[i] * ((double)slwX - x0 - px[i]) + ny[i] * ((double)slwY - y0 - py[i]);
		sum += e * e;
	}
	r = 2.0 * sqrt(sum / 3.0);
	pst2DPositionTag->slwX = slwX;
	pst2DPositionTag->slwY = slwY;
	return r < (double)(UINT32_MAX - 1) ? (uint32_t)(r + 0.5) : UINT32_MAX - 1;
}

/* The tag lies on the anchor's bearing (orientation - AoA) at the distance of its time of flight.
 * The return value is as for AOA_2DPosition: 2 x the RMS of the range and line residuals at the
 * returned (rounded) tag. */
EXPORT uint32_t CALLCONV AOA_TOF_2DPosition(const t2DPosition *pst2DPositionAnchor, int16_t swOrientationAnchor, int16_t swAoAAnchor,
                                            uint32_t udwTOFAnchor, t2DPosition *pst2DPositionTag)
{
	const double bearing = (swOrientationAnchor - swAoAAnchor) * DEG_TO_RAD;
	const double d = udwTOFAnchor * CM_PER_PS;
	const double x0 = (double)pst2DPositionAnchor->slwX, y0 = (double)pst2DPositionAnchor->slwY;
	int64_t slwX, slwY;
	double dx, dy, e1, e2, r;

	if (!RoundToPosition(x0 + d * cos(bearing), &slwX) || !RoundToPosition(y0 + d * sin(bearing), &slwY))
	{
		pst2DPositionTag->slwX = INT64_MIN;
		pst2DPositionTag->slwY = INT64_MIN;
		return UINT32_MAX;
	}
	dx = (double)slwX - x0;
	dy = (double)slwY - y0;
	e1 = hypot(dx, dy) - d;
	e2 = -sin(bearing) * dx + cos(bearing) * dy;
	r = 2.0 * sqrt(0.5 * (e1 * e1 + e2 * e2));
	pst2DPositionTag->slwX = slwX;
	pst2DPositionTag->slwY = slwY;
	return r < (double)(UINT32_MAX - 1) ? (uint32_t)(r + 0.5) : UINT32_MAX - 1;
}

/* No caller: exported so that the wrapper's binding, which stops at the first missing export,
 * completes. It does nothing. */
EXPORT void CALLCONV AOA_Test(void)
{
}
