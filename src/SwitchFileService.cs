/*
 * Adds no members, so all reads, writes and deletes use local files.
 */
using UnityEngine;

public class SwitchFileService : FileService
{
}
