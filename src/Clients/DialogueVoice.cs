/*
 * Plays random voice clips while dialogue text appears: SetVoice supplies clips, BeginLine resets
 * counters, and Reveal counts newly shown letters or digits, sounding one clip once enough
 * accumulate and the source and interval allow.
 */
using TMPro;
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
[RequireComponent(typeof(AudioSource))] public sealed class DialogueVoice:MonoBehaviour{
[SerializeField,Min(.05f)]float minimumInterval=.12f;
[SerializeField,Min(1)]int lettersPerSound=2;
AudioSource source;AudioClip[] clips;
float nextSoundTime;int letters,previous=-1;
void Awake(){source=GetComponent<AudioSource>();}
public void SetVoice(AudioClip[] value){Silence();clips=value;previous=-1;}
public void BeginLine(){Silence();letters=0;nextSoundTime=0;}
public void Silence(){if(source)source.Stop();}
void OnDisable(){Silence();}
public void Reveal(TMP_Text label,int from,int to){
if(clips==null||clips.Length==0||Time.timeScale<=0)return;
bool visible=false;
for(int i=from;i<to&&i<label.textInfo.characterCount;i++)
if(char.IsLetterOrDigit(label.textInfo.characterInfo[i].character)){letters++;visible=true;}
// Letters keep counting while blocked here.
if(!visible||letters<lettersPerSound||source.isPlaying||Time.unscaledTime<nextSoundTime)return;
// Rolls among the other clips and skips past the last one, so none repeats; with 4 clips and
// previous 2, a roll of 2 becomes 3.
int index=clips.Length==1?0:Random.Range(0,clips.Length-(previous<0?0:1));
if(clips.Length>1&&previous>=0&&index>=previous)index++;
previous=index;letters=0;nextSoundTime=Time.unscaledTime+minimumInterval;
source.clip=clips[index];source.pitch=Random.Range(.97f,1.03f);
if(source.clip)source.Play();
}
}
}
