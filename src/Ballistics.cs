/*
 * Solves polynomial equations and projectile-motion problems for aiming. SolveQuadric, SolveCubic
 * and SolveQuartic each return how many real roots they found and fill that many leading out
 * slots, so callers read only as many outputs as the returned count. SolveQuartic builds on the
 * cubic and quadratic solvers, and the moving-target arc solvers call SolveQuartic or SolveQuadric
 * to get flight times. The arc solvers then turn a time or an angle into a launch velocity. The
 * static-target and analytical solvers treat gravity as a positive magnitude pulling toward
 * negative y.
 */
using UnityEngine;
using System;

public class Ballistics {
    /// <summary>
    /// Any value strictly within 1e-9 of zero counts as zero, so a discriminant that rounding
    /// leaves slightly off zero still counts as a repeated root.
    /// </summary>
    public static bool IsZero(double d) {
        return ((d > -1.0E-9) && (d < 1.0E-9));
    }

    /// <summary>
    /// Finds the real roots of c0·x² + c1·x + c2 after dividing through by c0, so c0 must be
    /// non-zero. With p = c1/(2c0) and q = c2/c0, the roots are -p ± sqrt(p² - q). Example x² - 3x
    /// + 2: p = -1.5, q = 2 and D = 0.25, giving s0 = 2 and s1 = 1. s0 is always the larger of a
    /// pair.
    /// </summary>
    public static int SolveQuadric(double c0, double c1, double c2, out double s0, out double s1) {
        s0 = double.NaN;
        s1 = double.NaN;

        var p = c1 / (2 * c0);
        var q = c2 / c0;
        var D = p * p - q;

        // A near-zero discriminant gives one double root in s0 and leaves s1 NaN; a negative
        // discriminant gives no real roots.
        if(IsZero(D)) {
            s0 = -p;
            return 1;
        } else if(D < 0) {
            return 0;
        } else {
            var sqrt_D = Math.Sqrt(D);
            s0 = sqrt_D - p;
            s1 = -sqrt_D - p;
            return 2;
        }
    }

    /// <summary>
    /// Finds the real roots of c0·x³ + c1·x² + c2·x + c3 by Cardano's method. It divides through by
    /// c0, solves the depressed cubic whose roots are x + A/3, then shifts the roots back at the
    /// end. Example x³ - 6x² + 11x - 6: A = -6, Q = -1/3, R = 0 and D = -1/27, so the trigonometric
    /// branch gives 1, 0 and -1, which the shift by -2 turns into 3, 2 and 1.
    /// </summary>
    public static int SolveCubic(double c0, double c1, double c2, double c3, out double s0, out double s1, out double s2) {
        s0 = double.NaN;
        s1 = double.NaN;
        s2 = double.NaN;

        int num;

        double sub;
        var A = c1 / c0;
        var B = c2 / c0;
        var C = c3 / c0;
        var A2 = A * A;
        var Q = 1.0 / 3.0 * (-1.0 / 3.0 * A2 + B);
        var R = 1.0 / 2.0 * (2.0 / 27.0 * A * A2 - 1.0 / 3.0 * A * B + C);
        var Q3 = Q * Q * Q;
        var D = R * R + Q3;

        // D near zero means repeated roots. If R is also zero, all three roots coincide and one
        // root is reported; otherwise there is a single root 2u and a double root -u.
        if(IsZero(D)) {
            if(IsZero(R)) {
                s0 = 0;
                num = 1;
            } else {
                // Math.Pow returns NaN for a negative base with a fractional exponent, so the cube
                // root is taken of |R| and the sign is restored afterwards.
                var u = Math.Sign(-R) * Math.Pow(Math.Abs(R), 1 / 3.0);
                s0 = 2 * u;
                s1 = -u;
                num = 2;
            }
        } else if(D < 0) {
            // D below zero means three distinct real roots, found with the trigonometric form. Q³
            // < -R² forces Q to be negative here, so both square roots are real.
            var phi = 1.0 / 3.0 * Math.Acos(-R / Math.Sqrt(-Q3));
            var t = 2 * Math.Sqrt(-Q);
            s0 = t * Math.Cos(phi);
            s1 = -t * Math.Cos(phi + Math.PI / 3.0);
            s2 = -t * Math.Cos(phi - Math.PI / 3.0);
            num = 3;
        } else {
            // D above zero leaves one real root, u + v, with signed cube roots taken for the same
            // reason as above.
            var sqrt_D = Math.Sqrt(D);
            var u = Math.Sign(sqrt_D - R) * Math.Pow(Math.Abs(sqrt_D - R), 1 / 3.0);
            var v = -Math.Sign(sqrt_D + R) * Math.Pow(Math.Abs(sqrt_D + R), 1 / 3.0);
            s0 = u + v;
            num = 1;
        }

        // Undoes the depressing substitution, and only on the slots that were filled.
        sub = 1 / 3.0 * c1 / c0;
        if(num > 0) { s0 -= sub; }
        if(num > 1) { s1 -= sub; }
        if(num > 2) { s2 -= sub; }

        return num;
    }

    /// <summary>
    /// Finds the real roots of a quartic by Ferrari's method. It divides by c0 and substitutes to
    /// remove the cubic term, giving depressed coefficients p, q and r. It then solves the
    /// resolvent cubic for one value z and splits the depressed quartic into two quadratics whose
    /// roots fill the out slots in order. Slots past the returned count may hold NaN or leftover
    /// resolvent roots.
    /// </summary>
    public static int SolveQuartic(double c0, double c1, double c2, double c3, double c4, out double s0, out double s1, out double s2, out double s3) {
        s0 = double.NaN;
        s1 = double.NaN;
        s2 = double.NaN;
        s3 = double.NaN;

        var coeffs = new double[4];
        int num;

        double z, u, v, sub;
        var A = c1 / c0;
        var B = c2 / c0;
        var C = c3 / c0;
        var D = c4 / c0;
        var A2 = A * A;
        var p = -0.375 * A2 + B;
        var q = 0.125 * A2 * A - 0.5 * A * B + C;
        var r = -0.01171875 * A2 * A2 + 0.0625 * A2 * B - 0.25 * A * C + D;

        if(IsZero(r)) {
            // With r at zero, the roots are 0 and those of the cubic y³ + p·y + q.
            coeffs[3] = q;
            coeffs[2] = p;
            coeffs[1] = 0;
            coeffs[0] = 1;
            // The cubic's roots go into s1 to s3 and the zero root into s0, so the count gains
            // one.
            num = SolveCubic(coeffs[0], coeffs[1], coeffs[2], coeffs[3], out s1, out s2, out s3) + 1;
            s0 = 0;
        } else {
            // These are the coefficients of the resolvent cubic z³ - (p/2)z² - r·z + (r·p/2 -
            // q²/8). Any one real root of it lets the quartic factor, and s0 is the one taken.
            coeffs[3] = 0.5 * r * p - 0.125 * q * q;
            coeffs[2] = -r;
            coeffs[1] = -0.5 * p;
            coeffs[0] = 1;
            SolveCubic(coeffs[0], coeffs[1], coeffs[2], coeffs[3], out s0, out s1, out s2);
            z = s0;

            // u and v are the square roots that build the two quadratic factors y² ± v·y + (z ∓
            // u). Near-zero values become exactly 0 instead of going through the square root.
            u = z * z - r;
            v = 2 * z - p;

            if(IsZero(u)) {
                u = 0;
            } else if(u > 0) {
                u = Math.Sqrt(u);
            } else { return 0; }
            if(IsZero(v)) {
                v = 0;
            } else if(v > 0) {
                v = Math.Sqrt(v);
            } else { return 0; }

            coeffs[2] = z - u;
            // The sign of v in each factor follows the sign of q. The y terms of the product then
            // come to 2·u·v with q's sign, matching the depressed quartic's q·y term.
            coeffs[1] = q < 0 ? -v : v;
            coeffs[0] = 1;

            num = SolveQuadric(coeffs[0], coeffs[1], coeffs[2], out s0, out s1);

            coeffs[2] = z + u;
            coeffs[1] = q < 0 ? v : -v;
            coeffs[0] = 1;

            // The second quadratic's roots go into the slots right after those the first one
            // filled, so the filled slots stay contiguous from s0.
            if(num == 0) { num += SolveQuadric(coeffs[0], coeffs[1], coeffs[2], out s0, out s1); }
            else if(num == 1) { num += SolveQuadric(coeffs[0], coeffs[1], coeffs[2], out s1, out s2); }
            else if(num == 2) { num += SolveQuadric(coeffs[0], coeffs[1], coeffs[2], out s2, out s3); }
        }

        // Shifts each found root by -A/4 to undo the depressing substitution.
        sub = 1 / 4.0 * A;
        if(num > 0) { s0 -= sub; }
        if(num > 1) { s1 -= sub; }
        if(num > 2) { s2 -= sub; }
        if(num > 3) { s3 -= sub; }

        return num;
    }

    /// <summary>
    /// Returns the horizontal distance covered by a launch at a fixed 45 degrees from
    /// initial_height above the landing level. Example speed 10, gravity 10, height 0: cos = sin ≈
    /// 0.7071, so the result is 0.7071 × (7.071 + 7.071) = 10, the flat-ground v²/g.
    /// </summary>
    public static float BallisticRange(float speed, float gravity, float initial_height) {
        // Derivation
        //   (1) x = v * cos * t
        //   (2) y = v * sin * t - 0.5 * g * t^2
        //   (3) t = (v * sin + sqrt(v^2 * sin^2 + 2 * g * h)) / g
        //   (4) solution: x = v * cos / g * (v * sin + sqrt((v * sin)^2 + 2 * g * h))
        float angle = 0.78539816340f;
        float cosAngle = Mathf.Cos(angle);
        float sinAngle = Mathf.Sin(angle);
        return speed * cosAngle / gravity * (speed * sinAngle + Mathf.Sqrt(speed * speed * sinAngle * sinAngle + 2.0f * gravity * initial_height));
    }

    /// <summary>
    /// Finds launch velocities of length proj_speed that hit a fixed target. It uses tanθ = (v² ±
    /// sqrt(v⁴ - g(g·x² + 2y·v²)))/(g·x), with x the ground distance and y the height difference.
    /// The low and high angles give s0 and s1; if they are equal, only s0 is set. Example speed 10,
    /// gravity 10, target 10 away on flat ground: root = 10000 - 10 × 1000 = 0, both angles are
    /// atan2(100, 100) = 45 degrees, and one solution is returned.
    /// </summary>
    public static int SolveBallisticArc(Vector3 proj_pos, float proj_speed, Vector3 target, float gravity, out Vector3 s0, out Vector3 s1) {
        s0 = Vector3.zero;
        s1 = Vector3.zero;

        Vector3 diff = target - proj_pos;
        Vector3 diffXZ = new Vector3(diff.x, 0f, diff.z);
        float groundDist = diffXZ.magnitude;

        float speed2 = proj_speed * proj_speed;
        float speed4 = proj_speed * proj_speed * proj_speed * proj_speed;
        float y = diff.y;
        float x = groundDist;
        float gx = gravity * x;

        float root = speed4 - gravity * (gravity * x * x + 2 * y * speed2);

        // No solution
        if(root < 0) {
            return 0;
        }

        root = Mathf.Sqrt(root);

        float lowAngle = Mathf.Atan2(speed2 - root, gx);
        float highAngle = Mathf.Atan2(speed2 + root, gx);
        int numSolutions = lowAngle != highAngle ? 2 : 1;

        Vector3 groundDir = diffXZ.normalized;
        // The horizontal direction is scaled by cos and the up vector by sin, so the sum has
        // length proj_speed.
        s0 = groundDir * Mathf.Cos(lowAngle) * proj_speed + Vector3.up * Mathf.Sin(lowAngle) * proj_speed;
        if(numSolutions > 1) {
            s1 = groundDir * Mathf.Cos(highAngle) * proj_speed + Vector3.up * Mathf.Sin(highAngle) * proj_speed;
        }

        return numSolutions;
    }

    /// <summary>
    /// Aims at a target moving at constant velocity. The candidate flight times are the real roots
    /// of B·t⁴ + C·t³ + D·t² + E·t + F. For each positive time it computes the launch velocity that
    /// reaches the target's position after that time, and it returns at most two, shortest time
    /// first.
    /// </summary>
    public static int SolveBallisticArc(Vector3 proj_pos, float proj_speed, Vector3 target_pos, Vector3 target_velocity, float gravity, out Vector3 s0, out Vector3 s1) {
        s0 = Vector3.zero;
        s1 = Vector3.zero;

        var a = gravity;
        // Define Vectors
        var px = proj_pos.x;
        var py = proj_pos.y;
        var pz = proj_pos.z;
        var tx = target_pos.x;
        var ty = target_pos.y;
        var tz = target_pos.z;
        var tdx = target_velocity.x;
        var tdy = target_velocity.y;
        var tdz = target_velocity.z;
        var velocity = proj_speed;

        // Define Intermediate Terms
        var ex = (tx - px);
        var ez = (tz - pz);
        var ey = (ty - py);

        // Define Quartic Coefficents
        var A = -.5 * a;
        var B = A * A;
        var C = 2 * tdy * A;
        var D = (tdy * tdy + 2 * ey * A - velocity * velocity + tdx * tdx + tdz * tdz);
        var E = (2 * ey * tdy + 2 * ex * tdx + 2 * ez * tdz);
        var F = ey * ey + ex * ex + ez * ez;

        var times = new double[4];
        var num = SolveQuartic(B, C, D, E, F, out times[0], out times[1], out times[2], out times[3]);

        // Only the first num entries hold roots, so the sort covers just those. Ascending order
        // makes s0 the earliest intercept.
        Array.Sort(times, 0, num);
        // Calc Launch Angle
        var OutputVectors = new Vector3[2];
        int index = 0;
        for(int i = 0; i < num && index < 2; i++) {
            var t = times[i];
            // Zero or negative times can't be flown and are skipped; the divisions by t below also
            // need t to be non-zero.
            if(t <= 0) {
                continue;
            }
            OutputVectors[index].x = (float)((ex + tdx * t) / t);
            // Each horizontal part is the target's shifted offset divided by t. The vertical part
            // also subtracts A·t², which equals g·t²/2, to cover the fall during flight.
            OutputVectors[index].y = (float)((ey + tdy * t - A * t * t) / t);
            OutputVectors[index].z = (float)((ez + tdz * t) / t);

            index++;
        }

        if(index > 0) {
            s0 = OutputVectors[0];
        }
        if(index > 1) {
            s1 = OutputVectors[1];
        }

        return index;
    }

    /// <summary>
    /// Uses a fixed horizontal speed, so the flight time is the ground distance over lateral_speed.
    /// It returns the gravity and vertical launch speed of a parabola that starts at proj_pos.y,
    /// reaches max_height at half the time and ends at the target's height. Example start 0, max 2,
    /// end 0, time 1: gravity = -4(0 - 4 + 0)/1 = 16 and fire_velocity.y = 8, so y(t) = 8t - 8t²,
    /// which is 2 at t = 0.5 and 0 at t = 1.
    /// </summary>
    public static bool SolveBallisticArcLateral(Vector3 proj_pos, float lateral_speed, Vector3 target_pos, float max_height, out Vector3 fire_velocity, out float gravity) {
        fire_velocity = Vector3.zero;
        gravity = float.NaN;

        Vector3 diff = target_pos - proj_pos;
        Vector3 diffXZ = new Vector3(diff.x, 0f, diff.z);
		float lateralDist = diffXZ.magnitude;
        // A target straight above or below has no ground distance, so there is no direction to
        // fire in and the method returns false.
        if(lateralDist == 0) {
            return false;
        }

        var time = lateralDist / lateral_speed;

        fire_velocity = diffXZ.normalized * lateral_speed;

        var start_y = proj_pos.y;
        var high_y = max_height;
        var end_y = target_pos.y;
        gravity = -4 * (start_y - (2 * high_y) + end_y) / (time * time);

        fire_velocity.y = -(3 * start_y - (4 * high_y) + end_y) / time;

        return true;
    }

    /// <summary>
    /// Works like the lateral solver but along x only: z is ignored and fire_velocity.z stays 0.
    /// Because gravity is given, the time comes from inverting the same midpoint formula, t =
    /// sqrt(|4(y0 - 2·max + y1)/g|). The method fails when covering the x distance in that time
    /// would need more than max_lateral_speed.
    /// </summary>
    public static bool SolveBallisticArcComponents(Vector3 proj_pos, Vector3 target_pos, float max_lateral_speed, float max_height, float gravity, out Vector3 fire_velocity) {
        fire_velocity = Vector3.zero;

        Vector3 diffXZ = target_pos - proj_pos;
        float xDist = Mathf.Abs(diffXZ.x);
        if(xDist == 0) {
            return false;
        }
        var start_y = proj_pos.y;
        var high_y = max_height;
        var end_y = target_pos.y;
        float time = Mathf.Sqrt(Mathf.Abs(4 * (start_y - (2 * high_y) + end_y) / gravity));
        Debug.Log("Time: " + time.ToString());
        float lateralSpeed = xDist / time;
        Debug.Log("Lateral_Speed: " + lateralSpeed.ToString());
        if(lateralSpeed > max_lateral_speed) {
            return false;
        }
        fire_velocity.x = Mathf.Sign(diffXZ.x) * lateralSpeed;

        fire_velocity.y = -(3 * start_y - (4 * high_y) + end_y) / time;

        return true;
    }

    /// <summary>
    /// Works along x only. It picks a horizontal speed, clamped to maxVelocityX, then the vertical
    /// speed vy = (vx/|dx|)(dy + g·dx²/(2vx²)) that puts the arc through the target. It fails if vy
    /// exceeds maxVelocityY. Example dx = 10, dy = 5, gravity 10, large limits: a = 500, vx =
    /// sqrt(500/5) = 10 and vy = (10/10)(5 + 500/100) = 10, so the target is reached at t = 1.
    /// </summary>
    public static bool SolveAnalyticalBallisticArcComponents(Vector3 origin, Vector3 target, float maxVelocityX, float maxVelocityY, float gravity, out Vector3 initialVelocity) {
        initialVelocity = Vector3.zero;
        var xDelta = target.x - origin.x;
        var invXDelta = 1 / Mathf.Abs(xDelta);
        var yDelta = target.y - origin.y;
        var a = gravity * xDelta * xDelta * 0.5f;
        var i = MinimumVelocityX(yDelta, a);
        // Can't reach in time
        if(i < 0) {
            return false;
        }
        // Optimize through X
        if(i > maxVelocityX) {
            i = maxVelocityX;
        }
        var j = VelocityYgivenX(i, invXDelta, yDelta, a);
        // Exceeds Y velocity constraint
        if(j > maxVelocityY) {
            return false;
        }
        initialVelocity.x = i * Mathf.Sign(xDelta);
        initialVelocity.y = j;
        return true;
    }

    /// <summary>
    /// Does the same calculation as SolveAnalyticalBallisticArcComponents, with the two helper
    /// formulas written inline. The z part of the result is 0.
    /// </summary>
    public static bool SolveAnalyticalMinimalBallisticArcComponents(Vector3 origin, Vector3 target, float maxVelocityX, float maxVelocityY, float gravity, out Vector3 initialVelocity) {
        var xDelta = target.x - origin.x;
        var invXDelta = 1 / (xDelta < 0 ? -xDelta : xDelta);
        var yDelta = target.y - origin.y;
        var a = gravity * xDelta * xDelta * 0.5f;
        var i = a / yDelta;
        var velocityX = Mathf.Sqrt(i < 0f ? -i : i);
        // Can't reach in time
        if(velocityX < 0) {
            initialVelocity = Vector3.zero;
            return false;
        }
        // Optimize through X
        if(velocityX > maxVelocityX) {
            velocityX = maxVelocityX;
        }
        var velocityY = invXDelta * velocityX * (yDelta + a / (velocityX * velocityX));
        // Exceeds Y velocity constraint
        if(velocityY > maxVelocityY) {
            initialVelocity = Vector3.zero;
            return false;
        }
        initialVelocity = new Vector3(velocityX * (xDelta < 0 ? -1 : 1), velocityY, 0f);
        return true;
    }

    /// <summary>
    /// Returns the vertical launch speed for a given horizontal speed. Callers pass 1/|dx| as a, dy
    /// as b and g·dx²/2 as c.
    /// </summary>
    private static float VelocityYgivenX(float velocityX, float a, float b, float c) {
        return a * velocityX * (b + c / (velocityX * velocityX));
    }

    /// <summary>
    /// Returns sqrt(|c/b|). If b is zero the result is infinite, and the caller then clamps it to
    /// maxVelocityX.
    /// </summary>
    private static float MinimumVelocityX(float b, float c) {
        return Mathf.Sqrt(Mathf.Abs(c / b));
    }

    /// <summary>
    /// Leads a moving target in the XZ plane. It finds the time t at which a shot at lateral_speed
    /// meets the target's ground position, as a root of (|v0|² - s²)t² + 2(v1·v0)t + |v1|² = 0, and
    /// takes the smallest positive root. It then fits gravity and vertical speed so the arc is at
    /// max_height_offset above the higher of the start and impact heights at t/2.
    /// </summary>
    public static bool SolveBallisticArcLateral(Vector3 proj_pos, float lateral_speed, Vector3 target, Vector3 target_velocity, float max_height_offset, out Vector3 fire_velocity, out float gravity, out Vector3 impact_point) {
        fire_velocity = Vector3.zero;
        gravity = 0f;
        impact_point = Vector3.zero;

        Vector3 v0 = new Vector3(target_velocity.x, 0f, target_velocity.z);
        Vector3 v1 = target - proj_pos;
        v1.y = 0f;

        float a = Vector3.Dot(v0, v0) - lateral_speed * lateral_speed;
        float b = 2 * Vector3.Dot(v1, v0);
        float c = Vector3.Dot(v1, v1);

        double x0, x1;
        int root = SolveQuadric(a, b, c, out x0, out x1);

        // A double root is reported only in x0, so valid1 also requires two roots.
        bool valid0 = root > 0 && x0 > 0;
        bool valid1 = root > 1 && x1 > 0;

        if(!valid0 && !valid1) {
            return false;
        }

        float t;
        if(valid0 & valid1) t = Mathf.Min((float)x0, (float)x1);
        else t = valid0 ? (float)x0 : (float)x1;

        // The impact point follows the target's full velocity, including y, while the intercept
        // time used only its ground motion.
        impact_point = target + target_velocity * t;

        Vector3 fireVector = impact_point - proj_pos;
        fire_velocity = new Vector3(fireVector.x, 0f, fireVector.z).normalized * lateral_speed;

        var start_y = proj_pos.y;
        var high_y = Mathf.Max(proj_pos.y, impact_point.y) + max_height_offset;
        var end_y = impact_point.y;
        gravity = -4 * (start_y - (2 * high_y) + end_y) / (t * t);

        fire_velocity.y = -(3 * start_y - (4 * high_y) + end_y) / t;

        return true;
    }
}
