/*
 * A width by height grid of sprite pieces that are shifted by row or column and turned in 90°
 * steps. _pieceOrder maps each grid cell to the piece index in it, and _targetRotations holds each
 * piece's target angle. Update, which also runs in edit mode, sizes the arrays to pieces, eases
 * each piece toward its cell and angle, and on the first frame that order and angles match
 * solveOrder and solveRotation sets _solved and invokes onSolve. ShiftRow, ShiftColumn and Rotate
 * change only the targets and do nothing once solved.
 */
using System;
using UnityEngine.Events;
using UnityEngine;
using Random = System.Random;

[ExecuteInEditMode]
public class SlidePuzzle : MonoBehaviour
{
    #region Fields

    public SpriteRenderer[] pieces;
    public int width;
    public int height;

    public int[] solveOrder;
    public int[] solveRotation;
    public UnityEvent onSolve;

    public bool _solved;
    private int[] _targetRotations;

    #endregion

    #region Lifecycle

    private Vector2 _pieceSize;
    private int[] _pieceOrder;

    void Update()
    {
        // The piece count must equal width times height exactly, or Update neither moves pieces
        // nor checks for a solve.
        if (pieces == null || pieces.Length < (width * height) || pieces.Length > (width * height))
            return;

        // A resized solveOrder or solveRotation comes back all zeros, losing earlier values.
        if (solveOrder == null || solveOrder.Length != pieces.Length)
        {
            solveOrder = new int[pieces.Length];
        }

        if (solveRotation == null || solveRotation.Length != pieces.Length)
        {
            solveRotation = new int[pieces.Length];
        }

        //Force Update Targets
        if (_pieceOrder == null || _pieceOrder.Length != pieces.Length)
        {
            _pieceOrder = new int[pieces.Length];
            for (int i = 0; i < pieces.Length; i++)
            {
                _pieceOrder[i] = i;
            }
        }

        if (_targetRotations == null || _targetRotations.Length != pieces.Length)
        {
            _targetRotations = new int[pieces.Length];
            for (int i = 0; i < pieces.Length; i++)
            {
                _targetRotations[i] = 0;
            }
        }

        _pieceSize = pieces[0].size;

        var basisPos = new Vector3();
        // Centre of the top-left cell, which centres the grid on the local origin; with width 3
        // and piece width 1, x is -1 and cells sit at -1, 0 and 1.
        basisPos.x = -(width * 0.5f) * _pieceSize.x + _pieceSize.x * 0.5f;
        basisPos.y = (height * 0.5f) * _pieceSize.y - _pieceSize.y * 0.5f;

        for (int i = 0; i < pieces.Length; i++)
        {
            // Finds the cell holding piece i; row 0 is at the top and rows go down in local y.
            // With width 3, cell 5 gives x 2, y 1.
            var targetIndex = Array.IndexOf(_pieceOrder, i);

            var x = targetIndex % width;
            var y = targetIndex / width;

            var pos = pieces[i].transform.localPosition;
            var targetPos = new Vector3(x * _pieceSize.x, -y * _pieceSize.y) + basisPos;

            // Moves 5 units per second, so shifts animate rather than jump.
            pieces[i].transform.localPosition = Vector3.MoveTowards(pos, targetPos, 5f * Time.deltaTime);

            //Rotation
            var rot = pieces[i].transform.localRotation;
            var targetRot = Quaternion.Euler(0, 0, _targetRotations[i]);
            // Turns at 90° per second, so one Rotate step takes one second.
            pieces[i].transform.localRotation = Quaternion.RotateTowards(rot, targetRot, 90f * Time.deltaTime);
        }

        if (_solved) return;

        bool success = true;
        // solveOrder is compared per cell, while solveRotation is compared per piece index.
        for(int i = 0; i < pieces.Length; i++)
        {
            if(_pieceOrder[i] != solveOrder[i])
            {
                success = false;
                break;
            }

            if(_targetRotations[i] != solveRotation[i])
            {
                success = false;
                break;
            }
        }

        if (success)
        {
            _solved = true;
            if (onSolve != null)
            {
                onSolve.Invoke();
            }
        }
    }

    /// <summary>
    /// Shifts row y right by one with wrap-around, e.g. pieces [a,b,c] become [c,a,b]; y must lie
    /// in 0 to height-1.
    /// </summary>
    public void ShiftRow(int y)
    {
        if (_solved) return;

        var temp = new int[width];
        var offset = y * width;
        temp[0] = _pieceOrder[offset + width - 1];
        for (int i = 1; i < width; i++)
        {
            temp[i] = _pieceOrder[offset + (i - 1)];
        }

        for(int i = 0; i < width; i++)
        {
            _pieceOrder[offset + i] = temp[i];
        }
    }

    /// <summary>
    /// Shifts column x down by one with wrap-around, so the bottom piece moves to the top.
    /// </summary>
    public void ShiftColumn(int x)
    {
        if (_solved) return;

        var temp = new int[height];
        temp[0] = _pieceOrder[x + (height - 1) * width];
        for (int i = 1; i < height; i++)
        {
            temp[i] = _pieceOrder[x + (i - 1) * width];
        }

        for (int i = 0; i < height; i++)
        {
            _pieceOrder[x + i * width] = temp[i];
        }
    }

    public void Rotate(int i)
    {
        if (_solved) return;

        // The index wraps by the array length, and angles cycle 0, 90, 180, 270, 0.
        _targetRotations[i % _targetRotations.Length] = (_targetRotations[i % _targetRotations.Length] + 90) % 360;
    }
 
    /// <summary>
    /// Restores identity order and zero angles but leaves _solved as it is, so a solved puzzle
    /// stays locked.
    /// </summary>
    public void Reset()
    {
        _pieceOrder = new int[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            _pieceOrder[i] = i;
        }

        _targetRotations = new int[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            _targetRotations[i] = 0;
        }
    }

    #endregion
}
