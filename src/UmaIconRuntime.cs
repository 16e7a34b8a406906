/*
 * Loads a 256x256 PNG named after the file's base name from root's icons folder and sets it as the
 * entity's sprite icon. It throws if the file is missing, does not decode, has the wrong size, or
 * is not read back.
 */
using System;
using System.IO;
using UnityEngine;
using Landfall.TABS;
internal static class UmaIconRuntime {
  internal static void Install(DatabaseEntity entity,string root,string file) {
    string id=Path.GetFileNameWithoutExtension(file);
    string path=Path.Combine(Path.Combine(root,"icons"),id+".png");
    if(!File.Exists(path)) throw new FileNotFoundException("Icon missing",path);
    Texture2D texture=new Texture2D(2,2,TextureFormat.RGBA32,false);
    // LoadImage resizes the 2x2 placeholder to the decoded size, so the size check applies to the
    // PNG itself. A rejected texture is destroyed before the throw.
    if(!texture.LoadImage(File.ReadAllBytes(path),false)||texture.width!=256||texture.height!=256){
      UnityEngine.Object.Destroy(texture);throw new InvalidDataException("Icon decode");
    }
    texture.name="UmaIcon_"+id;
    texture.wrapMode=TextureWrapMode.Clamp;
    texture.filterMode=FilterMode.Bilinear;
    Sprite sprite=Sprite.Create(texture,new Rect(0,0,256,256),new Vector2(0.5f,0.5f),100f);
    sprite.name=texture.name;
    entity.SetSpriteIconPath("");
    entity.SetSpriteIcon(sprite);
    if(entity.GetSpriteIcon()!=sprite)throw new InvalidOperationException("Icon getter mismatch");
    UnityEngine.Debug.Log("UMA_ICON_READY "+id);
  }
}
