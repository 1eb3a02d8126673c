/*
 * Builds and scripts a walled courtyard level. LoadContent places collision rectangles, building
 * models, a raven and props around the origin (ox, oy), and heightmap and mapCollision report
 * ground height and wall pushes for that area. Progress is one shared counter, cuttrack: the first
 * updateAI call appends thirteen soldiers and moves it from 0 to 1, then getText or the cutscene
 * opening sets it to 2. From stage 2 on, Update advances cuttime, and its threshold crossings time
 * the soldiers' actions and the camera cuts. cutsceneUpdate steps cuttrack through camera shots
 * and scripted fights, and checkVictory reports the level finished once cuttrack reaches 26.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;


namespace Labyrinth{
/// <summary>
/// updateAI, Update, cutsceneUpdate, getText and checkVictory all read or write cuttrack. reload
/// rewinds it without discarding the soldiers already added.
/// </summary>
class WorldTen : World{
Object world_ten, world_ten_wall, world_ten_corner;
Object world_grass;
Object raven;

/// <summary>
/// Twelve props loaded with loadObject(true, ...). mapCollision tests them as circles, but only
/// below height 9.
/// </summary>
Object[] objects;
Object[] artobjects;
/// <summary>
/// Seven rectangles: three outer walls, two bottom wall pieces that stop at ox+60 and start at
/// ox+80, and two short pieces at those x values that line the ramp heightmap uses.
/// </summary>
CollisionObject[] blocks;
/// <summary>
/// Zero until getText has returned its one hint, then 1, so the hint appears once per reload.
/// </summary>
int texttrack;

/// <summary>
/// Script stage: 0 before the soldiers are set up, 1 when they are ready, 2 to 25 for camera and
/// fight steps, and 26 or higher for victory. The non-cutscene path jumps straight to 30.
/// </summary>
int cuttrack;
/// <summary>
/// cuttime counts game time from stage 2 on. oldtime holds the previous frame's value, so each
/// timed event fires only on the frame that crosses its threshold.
/// </summary>
TimeSpan cuttime, oldtime;
/// <summary>
/// Index in the AI array of the first of the thirteen added soldiers. It stays -1 until updateAI
/// first extends the array.
/// </summary>
int aioffset;
Vector3 charposition, towerpos;
/// <summary>
/// Radians added to the camera angle each cutscene frame; zero stops the orbit.
/// </summary>
double camAngSpeed;
/// <summary>
/// Per-frame vertical or z step of the camera during the descent and dolly stages.
/// </summary>
float camspeed;


public WorldTen(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm) : base(ref cont, ref gdm, diff,  ref fre,ref sm){ }

public override void LoadContent(){
texttrack = 0;
cuttrack = 0;
// Every position below is given relative to this origin, and heightmap subtracts it before testing
// the ramp.
ox = 10;
oy = -80;
windDir = new Vector3(0.4f,0,-0.7f);
windDir.Normalize();
windStr = 0.05f;
windSpeed = 0.5f;
camAngSpeed = 0;
camspeed = 0;
cuttime = new TimeSpan();
oldtime = new TimeSpan();
aioffset = -1;
charposition = Vector3.Zero;

suncolor = new Vector3(0.6f,0.6f,0.6f);
ambient = new Vector3(0.70f,0.70f,0.80f);
diffuse = new Vector3(0.55f,0.58f,0.6f);
bbambient = new Vector3(0.25f,0.3f,0.3f);
sundir = new Vector3(-0.3f,-1.0f,0.3f);
sundir.Normalize();

shadowheight = 30;
shadowdepth = 45;
shadowwidth = 90;

blocks = new CollisionObject[7];
for(int i=0; i < blocks.Length; i++){
  blocks[i] = new CollisionObject();
}

// Outer walls on the left, top and right.
blocks[0].makeRect(ox-10,oy,10,80,true);
blocks[1].makeRect(ox,oy-10,140,10,true);
blocks[2].makeRect(ox+140,oy,10,80,true);

// The opening between these two pieces is 20 wide, from local x 60 to 80, which matches the ramp
// box in heightmap.
blocks[3].makeRect(ox,oy+79,60,1);
blocks[4].makeRect(ox+80,oy+79,60,1);

blocks[5].makeRect(ox+59,oy+75,1,5);
blocks[6].makeRect(ox+80,oy+75,1,5);

// All four building meshes share one anchor at local x 70, so their model layouts line up.
world_grass = new Object(new Vector3(ox+70,0,oy), 0, -1);
world_grass.model = content.Load<Model>("models/objects/1000/world_grass");

world_ten = new Object(new Vector3(ox+70,0,oy), 0, -1);
world_ten.model = content.Load<Model>("models/objects/1000/world_ten");
world_ten.bumpmap = content.Load<Texture2D>("models/objects/1000/brickbump");

world_ten_corner = new Object(new Vector3(ox+70,0,oy), 0, -1);
world_ten_corner.model = content.Load<Model>("models/objects/1000/world_ten_corner");
world_ten_corner.bumpmap = content.Load<Texture2D>("models/objects/1000/windowbump");

world_ten_wall = new Object(new Vector3(ox+70,0,oy), 0, -1);
world_ten_wall.model = content.Load<Model>("models/objects/1000/world_ten_wall");
world_ten_wall.bumpmap = content.Load<Texture2D>("models/objects/1000/buildingbump");

// The raven sits over the ramp and stays hidden until cutscene stage 7 at 22 seconds.
raven = new Object(new Vector3(ox+80.5f,10,oy+79.5f), MathHelper.Pi, 6);
ol.loadObject(false, ref raven);
raven.alive = false;

objects = new Object[12];
objects[0] = new Object(new Vector3(ox+10,0,oy+55), 0, 114);
objects[1] = new Object(new Vector3(ox+10,0,oy+35), 0, 114);
objects[2] = new Object(new Vector3(ox+30,0,oy+15), 0, 114);
objects[3] = new Object(new Vector3(ox+50,0,oy+15), 0, 114);
objects[4] = new Object(new Vector3(ox+50,0,oy+35), 0, 114);
objects[5] = new Object(new Vector3(ox+50,0,oy+55), 0, 114);
objects[6] = new Object(new Vector3(ox+90,0,oy+15), 0, 114);
objects[7] = new Object(new Vector3(ox+90,0,oy+35), 0, 114);
objects[8] = new Object(new Vector3(ox+90,0,oy+55), 0, 114);
objects[9] = new Object(new Vector3(ox+110,0,oy+15), 0, 114);
objects[10] = new Object(new Vector3(ox+130,0,oy+35), 0, 114);
objects[11] = new Object(new Vector3(ox+130,0,oy+55), 0, 114);

for(int i=0; i < objects.Length; i++){
  ol.loadObject(true, ref objects[i]);

}

// Eighteen non-colliding decorations at height 5.2, with one id from 1001 to 1006 per row segment.
artobjects = new Object[18];
artobjects[0] = new Object(new Vector3(ox+35, 5.2f , oy+15 ), 0, 1001);
artobjects[1] = new Object(new Vector3(ox+45, 5.2f , oy+15 ), 0, 1001);
artobjects[2] = new Object(new Vector3(ox+95, 5.2f , oy+15 ), 0, 1002);
artobjects[3] = new Object(new Vector3(ox+105, 5.2f , oy+15 ), 0, 1002);
artobjects[4] = new Object(new Vector3(ox+115, 5.2f , oy+15 ), 0, 1002);
artobjects[5] = new Object(new Vector3(ox+15, 5.2f , oy+35 ), 0, 1003);
artobjects[6] = new Object(new Vector3(ox+25, 5.2f , oy+35 ), 0, 1003);
artobjects[7] = new Object(new Vector3(ox+35, 5.2f , oy+35 ), 0, 1003);
artobjects[8] = new Object(new Vector3(ox+95, 5.2f , oy+35 ), 0, 1004);
artobjects[9] = new Object(new Vector3(ox+105, 5.2f , oy+35 ), 0, 1004);
artobjects[10] = new Object(new Vector3(ox+115, 5.2f , oy+35 ), 0, 1004);
artobjects[11] = new Object(new Vector3(ox+15, 5.2f , oy+55 ), 0, 1005);
artobjects[12] = new Object(new Vector3(ox+25, 5.2f , oy+55 ), 0, 1005);
artobjects[13] = new Object(new Vector3(ox+35, 5.2f , oy+55 ), 0, 1005);
artobjects[14] = new Object(new Vector3(ox+45, 5.2f , oy+55 ), 0, 1005);
artobjects[15] = new Object(new Vector3(ox+95, 5.2f , oy+55 ), 0, 1006);
artobjects[16] = new Object(new Vector3(ox+105, 5.2f , oy+55 ), 0, 1006);
artobjects[17] = new Object(new Vector3(ox+115, 5.2f , oy+55 ), 0, 1006);

for(int i=0; i < artobjects.Length; i++){
  ol.loadObject(false, ref artobjects[i]);
}

}

/// <summary>
/// Records the position of an id 18 object as the tower target for stage 23; if there are several,
/// the last one wins. It then grows tileobjects by one hidden id 15 object, and because the array
/// is passed by ref, the caller receives the new, longer array.
/// </summary>
public override void linkLevel(ref Object[] tileobjects, ref Object[] norobjects){

foreach(Object ob in norobjects){
  if(ob.id == 18){ towerpos = ob.position; }
}

Object[] newobjects = new Object[tileobjects.Length + 1];
for(int i=0; i < tileobjects.Length; i++){
  newobjects[i] = tileobjects[i];
}
newobjects[tileobjects.Length] = new Object(Vector3.Zero, 0, 15);
ol.loadObject(false, ref newobjects[tileobjects.Length]);
newobjects[tileobjects.Length].alive = false;
tileobjects = newobjects;

}

/// <summary>
/// Converts to level-local coordinates. Inside the ramp box, height falls linearly from 5 at local
/// z 75 to 0 at z 80, so z 77 gives 3. Elsewhere the input height is rounded and then snapped to a
/// multiple of 5 by integer division: 7.6 rounds to 8, 8/5 is 1, giving 5. A height of 4.4 gives 0,
/// and -3 also gives 0 because division truncates toward zero.
/// </summary>
public override float heightmap(float x, float y, float z){
  float newx = x - ox;
  float newz = z - oy;
  float newy = y;
  if( inRect(60,75,20,5,newx,newz) ){
    newy = 5 - (newz - 75);
  } else {
    newy = 5*( (int)Math.Round(newy) / 5 );
  }
  return newy;
}

/// <summary>
/// Returns the first nonzero push from the walls, otherwise from the props. Each loop stops as soon
/// as col is nonzero, and each hit is normalized, so only the direction comes back.
/// </summary>
public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz){
  Vector2 col = Vector2.Zero;

  for(int i=0; i < blocks.Length && col == Vector2.Zero; i++){
    col =  blocks[i].checkCollisionCircle(x,z,rad,oldx,oldz);
    if(col != Vector2.Zero) { col.Normalize(); }
  }

  // Props are skipped for anything at height 9 or above.
  if(col == Vector2.Zero && y < 9){

  for(int i=0; i < objects.Length && col == Vector2.Zero; i++){
    if(objects[i].id != 402 || y <= 0.0f)
      col = objects[i].checkCollisionCircle(x,z,rad, oldx,oldz); 
    if(col != Vector2.Zero) { col.Normalize(); }
  }

  }


  return col;
}

/// <summary>
/// This level never pushes the camera.
/// </summary>
public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz){
  return Vector2.Zero;
}

/// <summary>
/// Activates columns 0 and 1 of every row, plus columns 2 and 3 of rows 6 to 9. The map needs at
/// least ten rows, every row needs at least two entries, and rows 6 to 9 need at least four.
/// </summary>
public override void activateMap(ref Tile[][] map){

for(int i=0; i < map.Length; i++){
  map[i][0].active = true;
  map[i][1].active = true;
}

map[6][2].active = true;
map[6][3].active = true;
map[7][2].active = true;
map[7][3].active = true;
map[8][2].active = true;
map[8][3].active = true;
map[9][2].active = true;
map[9][3].active = true;

}

/// <summary>
/// Rewinds to stage 0 but keeps aioffset. The next updateAI call therefore revives and repositions
/// the existing soldiers instead of appending more.
/// </summary>
public override void reload(){
texttrack = 0;
cuttrack = 0;
camAngSpeed = 0;
camspeed = 0;
cuttime = new TimeSpan();
}

/// <summary>
/// True when the object is under 3.5 units away horizontally and angleDiff from the facing angle is
/// below 0.7.
/// </summary>
private bool canInteract(Vector3 upos, float face, Vector3 opos){
 double dist = distanceIgnoreY(ref upos, ref opos);
 if( dist < 3.5 ){
   float angDiff = angleDiff(ref upos, ref opos, face);
   if(angDiff < 0.7f){ return true; }
 }
 return false;
}

public override bool tryInteract(Vector3 position, float face){
return false;
}

/// <summary>
/// On difficulty 1 this asks for song 1 on every call. The single hint fires the first time the
/// player reaches z 0 or less: it forces song 3 and sets the screen position and a 5-second
/// duration through the ref arguments. It also sets cuttrack to 2, so Update starts the timer that
/// paces the soldiers.
/// </summary>
public override string getText(ref int x, ref int y, ref int sec, Vector3 position){

if(difficultly == 1){
	soundmanager.playSong(1);
}

if(texttrack == 0){
if(position.Z <= 0 && difficultly == 1){

soundmanager.forcePlaySong(3);

x = 300; y = 100; sec = 5; texttrack++; cuttrack = 2;
return "Use all your powers. Press the shoulder buttons.";}
}

return "";
}

/// <summary>
/// Handles three cases. The first call appends the soldiers and returns the grown array through ai.
/// A call after reload (cuttrack 0 with aioffset set) revives and repositions them. Any later call
/// turns them toward the player and keeps them on the ground. The timed actions at the end run in
/// every case.
/// </summary>
public override void updateAI(ref AI[] ai, ref Vector3 lastspot){

charposition = lastspot;

if(cuttrack == 0 && aioffset < 0){
  cuttrack++;

  // The thirteen soldiers go after the caller's existing AIs, so aioffset+k always names the same
  // soldier.
  AI[] newAI = new AI[ai.Length + 13];
  aioffset = ai.Length;

  for(int i=0; i < ai.Length; i++){
    newAI[i] = ai[i];
  }

  newAI[ai.Length] = new AI(2,3, new Vector3(70+ox, 5, oy+5.7f) );
  newAI[ai.Length+1] = new AI(2,3, new Vector3(62+ox, 5, oy+10) );
  newAI[ai.Length+2] = new AI(2,3, new Vector3(90+ox, 5, oy+22) );
  newAI[ai.Length+3] = new AI(2,3, new Vector3(68+ox, 5, oy+10) );
  newAI[ai.Length+4] = new AI(2,3, new Vector3(130+ox, 5, oy+64) );
  newAI[ai.Length+5] = new AI(2,3, new Vector3(70+ox, 0, oy+79) );
  newAI[ai.Length+6] = new AI(2,3, new Vector3(10+ox, 5, oy+64) );
  newAI[ai.Length+7] = new AI(2,3, new Vector3(67+ox, 0, oy+79) );
  newAI[ai.Length+8] = new AI(2,3, new Vector3(73+ox, 0, oy+79) );
  newAI[ai.Length+9] = new AI(2,3, new Vector3(53+ox, 5, oy+12) );
  newAI[ai.Length+10] = new AI(2,3, new Vector3(90+ox, 5, oy+45) );
  newAI[ai.Length+11] = new AI(2,3, new Vector3(47+ox, 5, oy+42) );
  newAI[ai.Length+12] = new AI(2,3, new Vector3(95+ox, 5, oy+75) );

  Model model = content.Load<Model>("models/soldier/soldier");

  for(int i=ai.Length; i < newAI.Length; i++){
    newAI[i].loadAI(2, ref model, MathHelper.Pi*3f/2f);
    newAI[i].startIdle();
  }

  // Soldiers 5, 7 and 8 start hidden; only the difficulty 0 timeline reveals them, at 43.5 and 41
  // seconds.
  newAI[ai.Length+5].alive = false;
  newAI[ai.Length+7].alive = false;
  newAI[ai.Length+8].alive = false;

  ai = newAI;

} else if(cuttrack == 0){
  cuttrack++;

for(int i=aioffset; i < ai.Length; i++){
  ai[i].alive = true;
}

  // Same spots as the first setup, except that soldiers 5, 7 and 8 now start at height 5. Later
  // calls set Y from heightmap.
  ai[aioffset].position = new Vector3(70+ox, 5, oy+5.7f);
  ai[aioffset+1].position = new Vector3(62+ox, 5, oy+10);
  ai[aioffset+2].position = new Vector3(90+ox, 5, oy+22);
  ai[aioffset+3].position = new Vector3(68+ox, 5, oy+10);
  ai[aioffset+4].position = new Vector3(130+ox, 5, oy+64);
  ai[aioffset+5].position = new Vector3(70+ox, 5, oy+79);
  ai[aioffset+6].position = new Vector3(10+ox, 5, oy+64);
  ai[aioffset+7].position = new Vector3(67+ox, 5, oy+79);
  ai[aioffset+8].position = new Vector3(73+ox, 5, oy+79);
  ai[aioffset+9].position = new Vector3(53+ox, 5, oy+12);
  ai[aioffset+10].position = new Vector3(90+ox, 5, oy+45);
  ai[aioffset+11].position = new Vector3(47+ox, 5, oy+42);
  ai[aioffset+12].position = new Vector3(95+ox, 5, oy+75);

  ai[aioffset+5].alive = false;
  ai[aioffset+7].alive = false;
  ai[aioffset+8].alive = false;
  

} else {
  for(int i=aioffset; i < ai.Length; i++){
      // Turns gradually until within 0.01 of facing the player, then points exactly at them.
      if(angleDiff(ref ai[i].position, ref charposition, ai[i].face ) > 0.01f ){
        ai[i].turnTowards(charposition);
      } else {
        ai[i].pointAt(charposition);
      }

      ai[i].position.Y = heightmap(ai[i].position.X, ai[i].position.Y, ai[i].position.Z);

  }
}

// Each test fires once, on the frame where cuttime reaches its threshold while oldtime was still
// below it. Only one branch runs per frame, and before stage 2 both times are zero, so nothing
// fires.
if(difficultly == 0){
if(cuttime.TotalSeconds >= 19.5 && oldtime.TotalSeconds < 19.5){
  ai[aioffset].startAction(1,true);
} else if(cuttime.TotalSeconds >= 33 && oldtime.TotalSeconds < 33){
  ai[aioffset+1].startAction(1,true);
} else if(cuttime.TotalSeconds >= 36 && oldtime.TotalSeconds < 36){
  ai[aioffset+2].startAction(1,true);
} else if(cuttime.TotalSeconds >= 43.5 && oldtime.TotalSeconds < 43.5){
  ai[aioffset+3].startAction(1,true);
  ai[aioffset+4].startAction(1,true);
  ai[aioffset+5].startAction(2,true); ai[aioffset+5].alive = true;
  ai[aioffset+6].startAction(1,true);
} else if(cuttime.TotalSeconds >= 41 && oldtime.TotalSeconds < 41){
  ai[aioffset+7].startAction(1,true); ai[aioffset+7].alive = true;
  ai[aioffset+8].startAction(1,true); ai[aioffset+8].alive = true;
} else if(cuttime.TotalSeconds >= 46 && oldtime.TotalSeconds < 46){
  ai[aioffset+9].startAction(1,true);
} else if(cuttime.TotalSeconds >= 50 && oldtime.TotalSeconds < 50){
  ai[aioffset+10].startAction(1,true);
  ai[aioffset+11].startAction(1,true);
  ai[aioffset+12].startAction(1,true);
}
} else {
// Other difficulties start one soldier every 4 seconds, the first on the first timed frame.
if(cuttime.TotalSeconds > 0 && oldtime.TotalSeconds == 0){
  ai[aioffset].startAction(1,true);
} else if(cuttime.TotalSeconds >= 4 && oldtime.TotalSeconds < 4){
  ai[aioffset+1].startAction(1,true);
} else if(cuttime.TotalSeconds >= 8 && oldtime.TotalSeconds < 8){
  ai[aioffset+2].startAction(1,true);
} else if(cuttime.TotalSeconds >= 12 && oldtime.TotalSeconds < 12){
  ai[aioffset+3].startAction(1,true);
} else if(cuttime.TotalSeconds >= 16 && oldtime.TotalSeconds < 16){
  ai[aioffset+4].startAction(1,true);
} else if(cuttime.TotalSeconds >= 20 && oldtime.TotalSeconds < 20){
  ai[aioffset+6].startAction(1,true);
} else if(cuttime.TotalSeconds >= 24 && oldtime.TotalSeconds < 24){
  ai[aioffset+9].startAction(1,true);
} else if(cuttime.TotalSeconds >= 28 && oldtime.TotalSeconds < 28){
  ai[aioffset+10].startAction(1,true);
} else if(cuttime.TotalSeconds >= 32 && oldtime.TotalSeconds < 32){
  ai[aioffset+11].startAction(1,true);
} else if(cuttime.TotalSeconds >= 36 && oldtime.TotalSeconds < 36){
  ai[aioffset+12].startAction(1,true);
} else if(cuttime.TotalSeconds >= 40 && lastspot.Z < -45){
  cuttrack = 30;
}
}

}

/// <summary>
/// The timer only runs from stage 2 on. oldtime is saved first so the crossing tests compare
/// consecutive frames.
/// </summary>
public override void Update(GameTime gameTime){

if(cuttrack >= 2){
oldtime = cuttime;
cuttime += gameTime.ElapsedGameTime;
}

// Once the raven's one-shot action 3 finishes, it switches to action 0. Every frame it also turns
// toward the last known player position.
if(raven.animDone() && raven.action == 3){
 raven.startAction(0, true);
}
raven.Update(gameTime);
raven.angle = pointAt(charposition, raven.position, raven.angle);

}

/// <summary>
/// Each call advances at most one camera stage. Stages place or move the camera through the ref
/// arguments, and most wait for a cuttime threshold before incrementing cuttrack. The method also
/// drives the player through newaction and face, and its common tail finds the nearest soldier,
/// runs the fight steps and applies the camera orbit.
/// </summary>
public override void cutsceneUpdate(ref Vector3 lastspot, ref float face, ref int newaction, ref AI[] ai, GameTime gameTime, ref Vector3 cameraPos, ref Vector3 cameraLookat, ref double camang){
charposition = lastspot;

if( cuttrack == 1){

// Places the player at a fixed spot and starts the descending, slowly orbiting opening shot.
// Entering stage 2 also starts the timer.
lastspot = new Vector3(80,0,10);
newaction = 22; face = 0;
cuttrack++;
soundmanager.Stop();
soundmanager.playSong(3, 0.6f);

cameraPos = new Vector3(lastspot.X, 15, lastspot.Z+8);
cameraLookat = lastspot;
camAngSpeed = 0.0008;  camspeed = 0;


} else if( cuttrack == 2 ){

// Above height 10 the drop speeds up by 0.00004 per frame. Between 5 and 10 the drop and the orbit
// both slow down. The stage ends when the camera reaches height 5 or after 10 seconds.
if(cameraPos.Y > 10){
camspeed += 0.00004f;
cameraPos.Y -= camspeed;
} else if(cameraPos.Y > 5) {
  if(camspeed > 0) camspeed -= 0.0001f;
  cameraPos.Y -= camspeed;
  if(camAngSpeed > 0){ camAngSpeed -= 0.0003; }
  else { camAngSpeed = 0; }
} else { cuttrack++; }

if(cuttime.TotalSeconds > 10){ cuttrack++; }

} else if( cuttrack == 3){

// Low side shot looking along the x axis, which stage 4 dollies along z.
cameraPos = new Vector3(lastspot.X-3, 1.8f, lastspot.Z-4);
cameraLookat = new Vector3(lastspot.X, cameraPos.Y, cameraPos.Z);
cuttrack++;
camspeed = 0.03f;
camAngSpeed = 0;

} else if( cuttrack == 4 ){

// camspeed falls by 0.0001 per frame from 0.03, so the dolly lasts 300 frames. After that the
// stage waits for 15 seconds.
if(camspeed > 0){

camspeed -= 0.0001f;
cameraPos.Z += camspeed;
cameraLookat.Z = cameraPos.Z;
} else if(cuttime.TotalSeconds >= 15){
cuttrack++;}

} else if( cuttrack == 5 ){

// High shot; stage 6 orbits it at 0.001 radians per frame until 20 seconds.
cameraPos = new Vector3(lastspot.X-4, 10, lastspot.Z-7);
cameraLookat = lastspot;
cameraLookat.Y = 2;
cuttrack = 6;

} else if( cuttrack == 6 ){

camAngSpeed = 0.001f;
    if(cuttime.TotalSeconds >= 20){ cuttrack++; }

} else if( cuttrack == 7 ){

camAngSpeed = 0;
cameraPos = new Vector3(lastspot.X, 5, lastspot.Z-3);
cameraLookat = lastspot;
cameraLookat.Y = 4;
// At 22 seconds the raven appears and plays its one-shot action 3.
if(cuttime.TotalSeconds >= 22){ cuttrack++;
  raven.alive = true;
  raven.startAction(3, false);
}

} else if( cuttrack == 8 ){

cameraPos = new Vector3(lastspot.X+7, 10, lastspot.Z-13);
// Frames the raven one unit above its origin until 23.7 seconds.
cameraLookat = raven.position;
cameraLookat.Y++;
if(cuttime.TotalSeconds >= 23.7){ cuttrack++; }

} else if( cuttrack == 9 ){

cameraPos = new Vector3(lastspot.X, 4.5f, lastspot.Z-2);
cameraLookat = lastspot;
cameraLookat.Y = 4.4f;
if(cuttime.TotalSeconds >= 24.7){ cuttrack++; }

} else if( cuttrack == 10 ){

cameraPos = new Vector3(lastspot.X+1, 5, lastspot.Z+9);
cameraLookat = lastspot;
cameraLookat.Y = 4.5f;

// At 26 seconds the first soldier starts action 17 and the camera cuts.
if(cuttime.TotalSeconds >= 26){
ai[aioffset].startAction(17, false);
cuttrack++;

cameraPos = new Vector3(lastspot.X+4, 3, lastspot.Z-3);
cameraLookat = new Vector3(lastspot.X + 0.5f, 3.5f, lastspot.Z-3.5f);


}

} else if( cuttrack == 11){

// Drifts the camera 0.0001 along -z per frame until 27 seconds, when the sound plays at the first
// soldier's position.
cameraPos.Z -= 0.0001f;

if(cuttime.TotalSeconds >= 27f){ cuttrack++;
  cameraPos = new Vector3(lastspot.X+1, 4.5f, lastspot.Z+9);
cameraLookat = lastspot;
cameraLookat.Y = 5;
 soundmanager.playSoundEffect("fwoosh2", ai[aioffset].position);
 
 
 }

} else if( cuttrack == 12 ){

if(cuttime.TotalSeconds >= 28.33f) { cameraPos = new Vector3(lastspot.X+4, 4.5f, lastspot.Z+0.5f);
cameraLookat = new Vector3(lastspot.X, 4, lastspot.Z);
cuttrack++;
}
} else if( cuttrack == 13 ){

if(cuttime.TotalSeconds >= 31.3f){ cuttrack++;

cameraLookat = new Vector3(lastspot.X, lastspot.Y+2, lastspot.Z);
// Behind-and-above shot. Stage 14 raises it by 0.06 per frame while tracking the player until 37
// seconds, then cuts to a wide shot.
cameraPos = new Vector3(lastspot.X, 8, lastspot.Z+10);
camAngSpeed = 0;
camang = (double)MathHelper.Pi*3/2;

}

} else if( cuttrack == 14 ){

cameraLookat.X = lastspot.X;
cameraLookat.Z = lastspot.Z;
cameraPos.Y += 0.06f;

  if(cuttime.TotalSeconds > 37f){
    cuttrack++;
    cameraLookat = lastspot;
    cameraPos = new Vector3(lastspot.X-25, 18, lastspot.Z);
    }
} else if( cuttrack >= 15 && cuttrack <= 20 ){
// Orbits the player at 0.02 radians per frame while the fight steps below advance the stage.
cameraLookat = lastspot;
camAngSpeed = 0.02f;
} else if( cuttrack == 21 ){

// Stage 21 only lifts the camera; the fight steps move the stage on to 22.
cameraPos.Y = 30;

} else if( cuttrack == 22 ){

cameraPos = new Vector3(lastspot.X-0.02f, 8, lastspot.Z+4);
cameraLookat.Y = 10;
camAngSpeed = 0;
cuttrack++;
// The timer restarts at zero, so the 4-second and 8-second waits of stages 23 and 24 count from
// here.
cuttime = new TimeSpan();

} else if( cuttrack == 23 && cuttime.TotalSeconds > 4 ){

cameraPos = new Vector3(lastspot.X-4, 9, lastspot.Z-3);
// Looks up at the tower position recorded in linkLevel.
cameraLookat = towerpos;
cameraLookat.Y = 15;
cuttrack++;

} else if( cuttrack == 24 && cuttime.TotalSeconds > 8 ){

cuttrack++;
cameraPos = new Vector3(lastspot.X-0.02f, 8.5f, lastspot.Z+4);
cameraLookat = lastspot;
cameraLookat.Y += 4;

} else if( cuttrack == 25 && (newaction == 0 || newaction == 1) ){
newaction = 1;
cuttrack++;
} else if(cuttrack == 24 || cuttrack == 25){

  // free.vector3a holds the target because angleDiff takes ref arguments. Within 0.1 the player
  // snaps to the target; otherwise they turn gradually.
  free.vector3a.X = 70+ox;
  free.vector3a.Y = 0;
  free.vector3a.Z = oy;

  if(angleDiff(ref lastspot, ref free.vector3a, face) < 0.1f){
    face = pointAt(new Vector3(70+ox, 0, oy), lastspot, face);
  } else {
    face = turnTowards(new Vector3(70+ox, 0, oy), lastspot, face);
  }

}

// Finds the nearest living soldier by horizontal distance, skipping the first soldier and any more
// than 100 units away. closest stays -1 if none qualifies, and stages 15 and 16 index the array
// with it, so those stages need a soldier in range.
int closest = -1;
float dist = 100;
float next = 0f;

for(int i=aioffset+1; i < ai.Length; i++){

if(ai[i].isDying()){ continue; }

next = distanceIgnoreY(ref ai[i].position, ref lastspot);
if(next < dist){
 dist =  next;
 closest = i;
}
}

// Each fight step waits for the player to come within 7 units of the nearest soldier, or for
// newaction to read 0 again. It then sets the player's next action, starts a matching soldier
// action and advances the stage.
if(cuttrack == 15){
  face = turnTowards(ai[closest].position, lastspot, face);
  if(dist <= 7){
  newaction = 27;
  ai[closest].startAction(15, false);
  cuttrack++;
  }

} else if( cuttrack == 16 && newaction != 27 ){
  face = turnTowards(ai[closest].position, lastspot, face);
  if(dist <= 7){
  newaction = 25;
  ai[closest].startAction(16, false);
  cuttrack++;
  }

} else if( cuttrack == 17 && newaction == 0 ){
  newaction = 26;
  cuttrack++;

  // Soldiers 7 and 8 react together to action 26.
  ai[aioffset+7].startAction(18, false);
  ai[aioffset+8].startAction(18, false);

} else if( cuttrack == 17 ){
 face = turnTowards(new Vector3(70+ox,10,oy),lastspot,face);
} else if( cuttrack == 18 && newaction == 0 ){
  newaction = 24;
  cuttrack++;
  face = turnTowards(ai[aioffset + 3].position, lastspot, face);
} else if( cuttrack == 18 ){
  face = turnTowards(ai[aioffset + 3].position, lastspot, face);
} else if( cuttrack == 19 ){
 
  if(dist <= 7){
  newaction = 23;
  ai[closest].startAction(17, false);
  cuttrack++;
  }
} else if( cuttrack == 20 && newaction == 0 ){
  newaction = 29;
  cuttrack++;
} else if( cuttrack == 21 && newaction == 0 ){
  newaction = 28;
  cuttrack++;
} else if( cuttrack == 20 || cuttrack == 21 ){
  face = turnTowards(new Vector3(70+ox,10,oy),lastspot,face);
}

// Advances the angle and places the camera on a horizontal circle around the look-at point,
// shrinking the radius by 0.005 each frame. X uses minus cosine and Z uses plus sine, and the
// Atan2 below follows the same convention. For example, a camera at lookat.X-5 with equal Z gives
// angle 0, so the orbit resumes without a jump.
if(camAngSpeed != 0){

camang += camAngSpeed;
float radius = distanceIgnoreY(ref cameraLookat, ref cameraPos) - 0.005f;

cameraPos.X = (float)( cameraLookat.X - radius*Math.Cos(camang) );
cameraPos.Z = (float)( cameraLookat.Z + radius*Math.Sin(camang) );

  } else {
  camang = Math.Atan2(cameraPos.Z - cameraLookat.Z, cameraLookat.X - cameraPos.X);
  }

  // Keeps camang between 0 and 2π.
  if(camang < 0){  camang += MathHelper.Pi*2f; }
  if(camang > MathHelper.Pi*2f){ camang -= MathHelper.Pi*2f; }

}

/// <summary>
/// Only difficulty 0 reports a cutscene for this level.
/// </summary>
public override bool checkCutScene(){

if(difficultly != 0){
	return false;
}

return true; }

/// <summary>
/// Reached when stage 25 ends in the cutscene, or through the 30 set in updateAI.
/// </summary>
public override bool checkVictory(){ return cuttrack >= 26; }

public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos){

// Skips all drawing when the given position is at z 20 or more and outside the box passed to
// inRect. The position is not offset by ox or oy here.
if(position.Z >= 20.0f && !inRect(60,10,40,40,position.X,position.Z) ){ return; }

  drawSomeObject(ref raven, ref gameTime);

  drawSomeObject(ref world_ten, ref gameTime);
  drawSomeObject(ref world_ten_wall, ref gameTime);
  drawSomeObject(ref world_ten_corner, ref gameTime);

    // The grass goes through the alpha path after the opaque building pieces.
    drawAlphaObject(ref world_grass, ref gameTime, 1f, true, false);

    for(int i=0; i < artobjects.Length; i++){
      drawSomeObject(ref artobjects[i], ref gameTime);
    }

    for(int i=0; i < objects.Length; i++){
      drawSomeObject(ref objects[i], ref gameTime);
    }

}

}

}
