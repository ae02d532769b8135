/* TDOALib: 2D position of a tag from the differences of its arrival times at anchors that are
 * synchronised to a master anchor, and the hyperbolas those differences describe.
 * Exports and prototypes as declared by the delegates in ../src/TDOALibDotNet.cs (cdecl, undecorated). */
#include <math.h>
#include <stddef.h>
#include <stdint.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALLCONV __cdecl
#else
#define EXPORT __attribute__((visibility("default")))
#define CALLCONV
#endif

/* Layout as TDOALibDotNet.t2DPosition: two 64-bit integers, positions in cm. */
typedef struct
{
	int64_t slwX;
	int64_t slwY;
} t2DPosition;

/* Times of arrival in ps, as the times of flight; distance in cm = time x 0.0299792458. */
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

static double Distance(const t2DPosition *pA, const t2DPosition *pB)
{
	return hypot((double)pA->slwX - (double)pB->slwX, (double)pA->slwY - (double)pB->slwY);
}

/* Distance difference dd = |tag - A0| - |tag - A1| in cm (positive: the tag is nearer to A1).
 * Each time of arrival is the anchor's reception delay from the master's sync frame to the tag's
 * frame, so dd = c x (ToA0 - ToA1) + |master - A0| - |master - A1|. A given dd (not INT64_MIN) is
 * taken as it is. Fails for coincident anchors and for a dd longer than the anchors' baseline by
 * more than 1 cm (the position unit, for rounding); a dd within that is clamped to the baseline. */
static int PairDifference(const t2DPosition *pMaster, const t2DPosition *pA0, uint64_t ulwToA0,
                          const t2DPosition *pA1, uint64_t ulwToA1, int64_t slwGiven, double *pdDD)
{
	const double baseline = Distance(pA0, pA1);
	double dd;

	if (slwGiven != INT64_MIN)
	{
		dd = (double)slwGiven;
	}
	else
	{
		dd = CM_PER_PS * (double)(int64_t)(ulwToA0 - ulwToA1) + Distance(pMaster, pA0) - Distance(pMaster, pA1);
	}
	if (baseline == 0.0 || !isfinite(dd) || fabs(dd) > baseline + 1.0)
	{
		return 0;
	}
	*pdDD = fmax(-baseline, fmin(baseline, dd));
	return 1;
}

/* Fills uwBuffersize points of the branch |P - A0| - |P - A1| = dd, uwResolution cm apart (chord).
 * prgst[0] is the vertex, prgst[k] (k < N - N/2) lies k steps to one side and prgst[N - k]
 * (1 <= k <= N/2) k steps to the other, so prgst[N/2..N-1] followed by prgst[0..N/2-1] is one curve. */
static void FillHyperbola(const t2DPosition *pA0, const t2DPosition *pA1, double dd,
                          uint16_t uwResolution, uint16_t uwBuffersize, t2DPosition *prgst)
{
	const double fx = (double)pA1->slwX - (double)pA0->slwX, fy = (double)pA1->slwY - (double)pA0->slwY;
	const double c = 0.5 * hypot(fx, fy);
	const double ex = fx / (2.0 * c), ey = fy / (2.0 * c);
	const double cx = 0.5 * ((double)pA0->slwX + (double)pA1->slwX), cy = 0.5 * ((double)pA0->slwY + (double)pA1->slwY);
	const double a = (dd >= 0.0 ? 0.5 : -0.5) * dd, b = sqrt(fmax(c * c - 0.25 * dd * dd, 0.0));
	const double s = dd >= 0.0 ? 1.0 : -1.0;
	const int n = uwBuffersize, half = uwBuffersize / 2;
	const int steps = (n - half) > half ? (n - half) : half + 1;
	double t = 0.0;
	int k;

	for (k = 0; k < steps; k++)
	{
		/* Point(t) = centre + e x s.a.cosh(t) +/- normal x b.sinh(t); e points from A0 to A1. */
		const double u = s * a * cosh(t), v = b * sinh(t);
		if (k < n - half)
		{
			if (!RoundToPosition(cx + ex * u - ey * v, &prgst[k].slwX) || !RoundToPosition(cy + ey * u + ex * v, &prgst[k].slwY))
			{
				prgst[k].slwX = prgst[k].slwY = INT64_MIN;
			}
		}
		if (k >= 1 && k <= half)
		{
			if (!RoundToPosition(cx + ex * u + ey * v, &prgst[n - k].slwX) || !RoundToPosition(cy + ey * u - ex * v, &prgst[n - k].slwY))
			{
				prgst[n - k].slwX = prgst[n - k].slwY = INT64_MIN;
			}
		}
		/* Next t: the chord to it is uwResolution long; it grows with dt, so bisect. */
		{
			double lo = 0.0, hi = 1.0;
			int i;
			while (hypot(a * (cosh(t + hi) - cosh(t)), b * (sinh(t + hi) - sinh(t))) < uwResolution && hi < 1024.0)
			{
				hi *= 2.0;
			}
			for (i = 0; i < 60; i++)
			{
				const double mid = 0.5 * (lo + hi);
				if (hypot(a * (cosh(t + mid) - cosh(t)), b * (sinh(t + mid) - sinh(t))) < uwResolution)
				{
					lo = mid;
				}
				else
				{
					hi = mid;
				}
			}
			t += 0.5 * (lo + hi);
		}
	}
}

static void FillInvalid(uint16_t uwBuffersize, t2DPosition *prgst)
{
	int k;
	for (k = 0; k < uwBuffersize; k++)
	{
		prgst[k].slwX = prgst[k].slwY = INT64_MIN;
	}
}

EXPORT uint32_t CALLCONV GetLibraryVersion(uint16_t *puwHVer, uint16_t *puwLVer, uint16_t *puwSubVer, uint32_t *pudwBuild)
{
	*puwHVer = 1;
	*puwLVer = 0;
	*puwSubVer = 0;
	*pudwBuild = 1;
	return 0;
}

EXPORT int64_t CALLCONV TDOA_GetDistanceOfArrivalDifference(const t2DPosition *pst2DPositionMaster,
                                                             const t2DPosition *pst2DPositionAnchor0, uint64_t ulwTimeOfArrivalAnchor0,
                                                             const t2DPosition *pst2DPositionAnchor1, uint64_t ulwTimeOfArrivalAnchor1)
{
	double dd;
	int64_t slwDD;

	if (!PairDifference(pst2DPositionMaster, pst2DPositionAnchor0, ulwTimeOfArrivalAnchor0, pst2DPositionAnchor1, ulwTimeOfArrivalAnchor1, INT64_MIN, &dd) ||
	    !RoundToPosition(dd, &slwDD))
	{
		return INT64_MIN;
	}
	return slwDD;
}

/* The tag P lies where |P - A0| - |P - A1| = dd01 and |P - A0| - |P - A2| = dd02. With r0 = |P - A0|
 * both are linear in P, so P = p + q.r0, and |P - A0| = r0 gives a quadratic in r0. Of its roots
 * with all three ranges >= 0, the one nearest the anchors' centroid is taken. Collinear or
 * coincident anchors, or no root, give UINT64_MAX and the tag's x and y INT64_MIN.
 * The return value is the diameter in cm of the error circle, 2 x the RMS of the two distance
 * difference residuals at the returned tag (a diameter, as the anchors' CircleRadius). */
EXPORT uint64_t CALLCONV TDOA_2DPosition(const t2DPosition *pst2DPositionMaster,
                                         const t2DPosition *pst2DPositionAnchor0, uint64_t ulwTimeOfArrivalAnchor0,
                                         const t2DPosition *pst2DPositionAnchor1, uint64_t ulwTimeOfArrivalAnchor1,
                                         int64_t slwDistanceDifferenceAnchor0Anchor1,
                                         const t2DPosition *pst2DPositionAnchor2, uint64_t ulwTimeOfArrivalAnchor2,
                                         int64_t slwDistanceDifferenceAnchor0Anchor2,
                                         t2DPosition *pst2DPositionTag, uint16_t uwResolution, uint16_t uwBuffersize,
                                         t2DPosition *prgstHyperbolaResultsA0ToA1, t2DPosition *prgstHyperbolaResultsA0ToA2)
{
	double d1 = 0.0, d2 = 0.0;
	const int ok1 = PairDifference(pst2DPositionMaster, pst2DPositionAnchor0, ulwTimeOfArrivalAnchor0, pst2DPositionAnchor1, ulwTimeOfArrivalAnchor1, slwDistanceDifferenceAnchor0Anchor1, &d1);
	const int ok2 = PairDifference(pst2DPositionMaster, pst2DPositionAnchor0, ulwTimeOfArrivalAnchor0, pst2DPositionAnchor2, ulwTimeOfArrivalAnchor2, slwDistanceDifferenceAnchor0Anchor2, &d2);
	const double x0 = (double)pst2DPositionAnchor0->slwX, y0 = (double)pst2DPositionAnchor0->slwY;
	const double ax = (double)pst2DPositionAnchor1->slwX - x0, ay = (double)pst2DPositionAnchor1->slwY - y0;
	const double bx = (double)pst2DPositionAnchor2->slwX - x0, by = (double)pst2DPositionAnchor2->slwY - y0;
	const double det = ax * by - ay * bx;
	double best = -1.0, bestX = 0.0, bestY = 0.0;
	int64_t slwX, slwY;

	if (prgstHyperbolaResultsA0ToA1 != NULL)
	{
		if (ok1)
		{
			FillHyperbola(pst2DPositionAnchor0, pst2DPositionAnchor1, d1, uwResolution, uwBuffersize, prgstHyperbolaResultsA0ToA1);
		}
		else
		{
			FillInvalid(uwBuffersize, prgstHyperbolaResultsA0ToA1);
		}
	}
	if (prgstHyperbolaResultsA0ToA2 != NULL)
	{
		if (ok2)
		{
			FillHyperbola(pst2DPositionAnchor0, pst2DPositionAnchor2, d2, uwResolution, uwBuffersize, prgstHyperbolaResultsA0ToA2);
		}
		else
		{
			FillInvalid(uwBuffersize, prgstHyperbolaResultsA0ToA2);
		}
	}
	if (!ok1 || !ok2 || fabs(det) <= 1e-9 * (ax * ax + ay * ay + bx * bx + by * by))
	{
		goto fail;
	}
	/* Relative to A0: a.P = (|a|^2 - d1^2)/2 + d1.r0, b.P = (|b|^2 - d2^2)/2 + d2.r0. */
	{
		const double k1 = 0.5 * (ax * ax + ay * ay - d1 * d1), k2 = 0.5 * (bx * bx + by * by - d2 * d2);
		const double px = (by * k1 - ay * k2) / det, py = (ax * k2 - bx * k1) / det;
		const double qx = (by * d1 - ay * d2) / det, qy = (ax * d2 - bx * d1) / det;
		const double qa = qx * qx + qy * qy - 1.0, qb = 2.0 * (px * qx + py * qy), qc = px * px + py * py;
		const double mx = (ax + bx) / 3.0, my = (ay + by) / 3.0;
		double roots[2];
		int count = 0, i;

		if (fabs(qa) < 1e-12)
		{
			if (qb != 0.0)
			{
				roots[count++] = -qc / qb;
			}
		}
		else
		{
			double disc = qb * qb - 4.0 * qa * qc;
			/* Inputs rounded to whole cm can push a real (tangent) solution just below zero. */
			if (disc < 0.0 && disc > -1e-6 * qb * qb)
			{
				disc = 0.0;
			}
			if (disc >= 0.0)
			{
				roots[count++] = (-qb + sqrt(disc)) / (2.0 * qa);
				roots[count++] = (-qb - sqrt(disc)) / (2.0 * qa);
			}
		}
		for (i = 0; i < count; i++)
		{
			const double r0 = roots[i];
			if (isfinite(r0) && r0 >= -0.5 && r0 - d1 >= -0.5 && r0 - d2 >= -0.5)
			{
				const double x = px + qx * r0, y = py + qy * r0;
				const double m = hypot(x - mx, y - my);
				if (best < 0.0 || m < best)
				{
					best = m;
					bestX = x;
					bestY = y;
				}
			}
		}
	}
	if (best < 0.0 || !RoundToPosition(x0 + bestX, &slwX) || !RoundToPosition(y0 + bestY, &slwY))
	{
		goto fail;
	}
	{
		const double x = (double)slwX - x0, y = (double)slwY - y0;
		const double e1 = hypot(x, y) - hypot(x - ax, y - ay) - d1;
		const double e2 = hypot(x, y) - hypot(x - bx, y - by) - d2;
		const double r = 2.0 * sqrt(0.5 * (e1 * e1 + e2 * e2));
		pst2DPositionTag->slwX = slwX;
		pst2DPositionTag->slwY = slwY;
		return r < 1.8e19 ? (uint64_t)(r + 0.5) : UINT64_MAX - 1;
	}

fail:
	pst2DPositionTag->slwX = INT64_MIN;
	pst2DPositionTag->slwY = INT64_MIN;
	return UINT64_MAX;
}
