/*
 * Holds a triangle's three corners and, on construction, its axis-aligned bounding rectangle,
 * grown outward from corner a by the other two corners.
 */
using UnityEngine;

public class EarClipTriangle {
    //The three points of the triangle
    public Vector2 a;
    public Vector2 b;
    public Vector2 c;

    public Rect bounds;

    public EarClipTriangle(Vector2 a, Vector2 b, Vector2 c) {
        this.a = a;
        this.b = b;
        this.c = c;

        // Starts as a zero-size rect at a, so the loop only widens it for b and c; setting xMin or
        // yMin keeps the opposite edge fixed.
        bounds = new Rect(a.x, a.y, 0, 0);

        Vector2[] points = { a, b, c };

        for (int i = 1; i < 3; i++) {
            if (points[i].x < bounds.xMin) bounds.xMin = points[i].x;
            if (bounds.xMax < points[i].x) bounds.xMax = points[i].x;
            if (points[i].y < bounds.yMin) bounds.yMin = points[i].y;
            if (bounds.yMax < points[i].y) bounds.yMax = points[i].y;
        }
    }
}
